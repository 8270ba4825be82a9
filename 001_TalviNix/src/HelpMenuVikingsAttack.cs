/*
 * Attack help submenu, opened by HelpMenuVikings for index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix
{
	public class HelpMenuVikingsAttack : PreviewSubMenu<HelpMenuVikingsAttack>
	{
	}
}
