/*
 * Supplies the image for LoadingScreenMenu; when it has no sprite, that menu clones this object
 * instead.
 */
using UnityEngine;

namespace TalviNix
{
	public class LoadingScreenContent : MonoBehaviour
	{
		public Sprite sprite;
	}
}
