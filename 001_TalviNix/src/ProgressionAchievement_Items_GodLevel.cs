using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "GodLevelAchievement", menuName = "TalviNix/Config/Achievements/GodLevel")]
	public class ProgressionAchievement_Items_GodLevel : ProgressionAchievement_Items
	{
        public override void CheckTriggerCondition(PlayerFaction playerFaction, int avatarType, CustomizationElement item)
        {

            // Gods with a locked set item are removed; the achievement triggers if any god set is left complete.
            HashSet<ItemProvider> completeGods = new HashSet<ItemProvider>()
            {
                ItemProvider.Freyja, ItemProvider.Thor, ItemProvider.Odin,
                ItemProvider.Loki, ItemProvider.Hel, ItemProvider.Idun
            };

            ProgressionManager.FindCustomizationElement(elementData =>
            {
                // Elements of gods already removed, or of other providers, are skipped.
                if (!completeGods.Contains(elementData.element.itemProvider))
                    return false;

                if (elementData.blueprintInfo == null)
                    return false;
            
                // Do not check items that require leveling up the character (not a set item)
                if (elementData.blueprintInfo.requiresMaxLevel)
                    return false;
            
                // We intend to find items that are not unlocked
                if (elementData.unlocked)
                    return false;

                // One locked set item disqualifies that god. Once all six are gone the search
                // stops early, because nothing can trigger.
                completeGods.Remove(elementData.element.itemProvider);
                if (completeGods.Count == 0)
                    return true;

                return false;
            });

            // Any god left in the set had no locked set item. Example: if only Loki has a locked
            // item, five gods remain and the trigger fires.
            if (completeGods.Count != 0)
                GameManagers.Platform.Achievements.Trigger(achievementNameId, 0);
        }
    }
}
