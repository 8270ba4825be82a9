using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "FashionAchievement", menuName = "TalviNix/Config/Achievements/Fashion")]
	public class ProgressionAchievement_Look_Fashion : ProgressionAchievement_Look
	{
        public int differentProvidersRequired;
        public PlayerFaction faction;

        public override void CheckTriggerCondition(PlayerFaction faction, int avatarType, List<int> items)
        {
            // An empty look never counts.
            if (items.Count == 0)
                return;

            // Don't check for set with different faction
            if (faction != this.faction)
                return;

            // We create a hashset with the different item providers (USES HASH CODE)
            HashSet<ItemProvider> itemsUsedProviders = new HashSet<ItemProvider>();

            // We count how many different set of items are we currently using
            foreach (var itemId in items)
            {
                // If the avatar is not using one element, the act is not fulfilled
                if (itemId == 0)
                    return;

                // Ids with no element data are skipped and do not count toward providers.
                var element = ProgressionManager.GetCustomizationElementData(itemId);

                if (element == null)
                    continue;

                // The set already ignores duplicates; this check only avoids a second Add.
                if (itemsUsedProviders.Contains(element.element.itemProvider))
                    continue;

                itemsUsedProviders.Add(element.element.itemProvider);
            }

            // If we are using enough different providers, we unlock the achievement
            if (differentProvidersRequired <= itemsUsedProviders.Count)
            {
                GameManagers.Platform.Achievements.Trigger(achievementNameId, 0);
                return;
            }
        }
    }
}
