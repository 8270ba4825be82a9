using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "FirstItemAchievement", menuName = "TalviNix/Config/Achievements/FirstItem")]
    public class ProgressionAchievement_Look_FirstItem : ProgressionAchievement_Look
	{
        /// <summary>
        /// Fires on any update with at least one entry, even if that entry is 0. Faction is
        /// ignored.
        /// </summary>
        public override void CheckTriggerCondition(PlayerFaction faction, int avatarType, List<int> items)
        {
            // Let's check if the player is using at least one element in the avatar
            if (items.Count >= 1)
            {
                // Just trigger the achievement every time the user updates customization
                GameManagers.Platform.Achievements.Trigger(achievementNameId, 0);
                return;
            }
        }
    }
}
