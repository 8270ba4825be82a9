/*
 * An AchievementsHub that runs the base achievement setup in Start; its override only calls the
 * base.
 */
using TalviNix.Game;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix 
{
    public class GameEventsAchievementsHub : AchievementsHub 
    {
        private void Start()
        {
            _SetupAchievements();
        }
        protected override void _SetupAchievements() 
        {
            base._SetupAchievements();
        }
    }
}
