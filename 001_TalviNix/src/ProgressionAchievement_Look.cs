/*
 * Progression achievements checked on customization updates: GetEvent files them under
 * Customization, and the hub passes faction, avatar type and the list of equipped item ids.
 */
using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix 
{
    public abstract class ProgressionAchievement_Look : ProgressionAchievement
    {
        public abstract void CheckTriggerCondition(PlayerFaction faction, int avatarType, List<int> items);

        public override ProgressionAchievementsHub.Event GetEvent()
        {
            return ProgressionAchievementsHub.Event.Customization;
        }
    }
}
