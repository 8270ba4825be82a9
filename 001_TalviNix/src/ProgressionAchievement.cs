/*
 * Base for progression achievements; each subclass names the hub event that routes to it.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	public abstract class ProgressionAchievement : AchievementBase
	{
        public abstract ProgressionAchievementsHub.Event GetEvent();
    }
}
