/*
 * Help subpage type that HelpMenuBoss shows for index 2; it adds no members.
 */
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBossDice : PreviewSubMenu<HelpMenuBossDice> { }
}
