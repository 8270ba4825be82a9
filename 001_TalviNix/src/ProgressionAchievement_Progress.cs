/*
 * Progression achievements that react to experience gains: filed under XPGain and checked with the
 * ProgressOutputData passed to the hub.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix 
{
    public abstract class ProgressionAchievement_Progress : ProgressionAchievement
    {
        public abstract void CheckTriggerCondition(ProgressOutputData progress);

        public override ProgressionAchievementsHub.Event GetEvent()
        {
            return ProgressionAchievementsHub.Event.XPGain;
        }
    }
}
