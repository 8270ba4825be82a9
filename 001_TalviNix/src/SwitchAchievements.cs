/*
 * Switch achievements type that adds nothing to the base achievement behavior.
 */
using UnityEngine;
using TalviNix.Inventory;

namespace TalviNix
{
    public class SwitchAchievements : PlatformAchievements
    {
    }
}
