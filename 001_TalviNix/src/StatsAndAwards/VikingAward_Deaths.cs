/*
 * Uses a hero's Deaths trigger count as the award value. The value is 0 when the stat is missing
 * or the player has no stats entry.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_Deaths", menuName = "TalviNix/Config/Awards/VikingAward_Deaths")]
    public class VikingAward_Deaths : VikingAwardPolarized
    {
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            float playerDeaths = 0;
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                // The as cast yields null for a stat of another type, which leaves the count at 0.
                SpecialActionStats deathStats = gameplayStats.GetGameplayStat("Deaths") as SpecialActionStats;
                if (deathStats != null)
                {
                    playerDeaths += deathStats.triggerCount;
                }
                return playerDeaths;
            }
            return 0;
        }
    }
}
