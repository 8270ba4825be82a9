/*
 * An achievement tied to a named game state; its check does nothing unless overridden.
 */
using UnityEngine;
using TalviNix.Game;

namespace TalviNix
{
	public class GameStateAchievement : AchievementBase
	{
        public string stateName;
        public virtual void CheckTriggerCondition() { }

    }
}
