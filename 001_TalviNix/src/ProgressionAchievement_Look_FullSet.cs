using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "FullSetAchievement", menuName = "TalviNix/Config/Achievements/FullSet")]
    public class ProgressionAchievement_Look_FullSet : ProgressionAchievement_Look
    {
        public int minimumItems = 5;
        public PlayerFaction faction;
        public ItemProvider setProvider;

        public override void CheckTriggerCondition(PlayerFaction faction, int avatarType, List<int> items)
        {
            // Avatar doesn't have enough items to complete this set
            if (items.Count < minimumItems)
                return;

            // Don't check for set with different faction
            if (faction != this.faction)
                return;

            // Let's check if all the items come from the same provider (REPRESENTATION OF A SET, WATCH OUT FOR SCRIPTABLE OBJECT)
            for (var i = items.Count - 1; i >= 0; i--)
            {
                // Unknown ids are skipped rather than failing the set. A look whose only known
                // items are setProvider items still counts.
                var element = ProgressionManager.GetCustomizationElementData(items[i]);

                if (element == null)
                    continue;

                // A single item from another provider cancels the trigger.
                if (element.element.itemProvider != setProvider)
                    return;
            }

            GameManagers.Platform.Achievements.Trigger(achievementNameId, 0);
        }
    }
}
