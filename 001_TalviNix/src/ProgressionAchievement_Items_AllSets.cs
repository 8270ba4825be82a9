using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AllSetsAchievement", menuName = "TalviNix/Config/Achievements/AllSets")]
	public class ProgressionAchievement_Items_AllSets : ProgressionAchievement_Items
	{
        /// <summary>
        /// Triggers only when no set item is still locked. The unlocked item and faction arguments
        /// are not used, so the whole catalogue is rescanned on each unlock.
        /// </summary>
        public override void CheckTriggerCondition(PlayerFaction playerFaction, int avatarType, CustomizationElement item)
        {
            var result = ProgressionManager.FindCustomizationElement(elementData =>
            {
                // We need the blueprintInfo to find out if this element is a set item
                if (elementData.blueprintInfo == null)
                    return false;
            
                // Do not check items that require leveling up the character (not a set item)
                if (elementData.blueprintInfo.requiresMaxLevel)
                    return false;
            
                // We intend to find items that are not unlocked, return true if we find them, cool
                if (elementData.unlocked)
                    return false;

                // Any locked set item stops the search with a non-null result, which blocks the
                // trigger.
                return true;
            });
            
            // Null means no locked set item was found, so every set item is unlocked. With no set
            // items at all this still triggers.
            if (result == null)
                GameManagers.Platform.Achievements.Trigger(achievementNameId, 0);
        }
    }
}
