/*
 * Uses a hero's RageLost counter amount as the award value. The value is 0 when the stat is
 * missing or the player has no stats entry.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_RagePointsLost", menuName = "TalviNix/Config/Awards/VikingAward_RagePointsLost")]
    public class VikingAward_RagePointsLost : VikingAwardPolarized
    {
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                float value = 0;
                // Read as SpecialCounterStats through amount. A stat of another type counts as 0.
                var special = gameplayStats.GetGameplayStat("RageLost") as SpecialCounterStats;
                if (special != null)
                {
                    value += special.amount;
                }
                return value;
            }
            return 0;
        }
    }
}
