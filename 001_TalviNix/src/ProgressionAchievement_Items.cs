/*
 * Progression achievements checked when an item unlocks: GetEvent files them under ItemUnlock, and
 * the hub calls the check with faction, avatar type and the unlocked item.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	public abstract class ProgressionAchievement_Items : ProgressionAchievement
	{
        public abstract void CheckTriggerCondition(PlayerFaction playerFaction, int avatarType, CustomizationElement item);
        public override ProgressionAchievementsHub.Event GetEvent()
        {
            return ProgressionAchievementsHub.Event.ItemUnlock;
        }
    }
}
