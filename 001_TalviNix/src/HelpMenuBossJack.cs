/*
 * Help subpage type that HelpMenuBoss shows for index 1; it adds no members.
 */
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBossJack : PreviewSubMenu<HelpMenuBossJack> { }
}
