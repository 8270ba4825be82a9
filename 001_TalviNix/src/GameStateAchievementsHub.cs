/*
 * After base setup in Start, subscribes to GameStateManager state changes and asks each
 * achievement to check its trigger. Every entry must be a GameStateAchievement, since a failed
 * as-cast yields null.
 */
using TalviNix.Game;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix 
{
    public class GameStateAchievementsHub : AchievementsHub 
    {
        private void Start()
        {
            _SetupAchievements();
            GameStateManager.Instance.OnStateChanged += _OnGameStateChanged;
        }

        private void _OnGameStateChanged()
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                (achievements[i] as GameStateAchievement).CheckTriggerCondition();
            }
        }
    }
}
