/*
 * Help subpage type that HelpMenuBoss shows for index 0; it adds no members.
 */
using TalviNix;
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBossBread : PreviewSubMenu<HelpMenuBossBread> { }
}
