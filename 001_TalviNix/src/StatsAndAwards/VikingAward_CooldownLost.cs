/*
 * Uses a hero's AbilityLost counter amount as the award value. The value is 0 when that stat is
 * missing or the player has no stats entry.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_CooldownLost", menuName = "TalviNix/Config/Awards/VikingAward_CooldownLost")]
    public class VikingAward_CooldownLost : VikingAwardPolarized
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
                // Read as SpecialCounterStats through amount rather than triggerCount. A stat of
                // another type counts as 0.
                var special = gameplayStats.GetGameplayStat("AbilityLost") as SpecialCounterStats;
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
