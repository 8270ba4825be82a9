/*
 * Help subpage type that HelpMenuBoss shows for index 3; it adds no members.
 */
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBossFortress : PreviewSubMenu<HelpMenuBossFortress> { }
}
