/*
 * Help subpage type that HelpMenuBoss shows for index 4; it adds no members.
 */
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBossPlunger : PreviewSubMenu<HelpMenuBossPlunger> { }
}
