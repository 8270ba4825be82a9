/*
 * Uses a hero's Evade trigger count as the award value. The value is 0 when the stat is missing or
 * the player has no stats entry.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_DodgeAmount", menuName = "TalviNix/Config/Awards/VikingAward_DodgeAmount")]
    public class VikingAward_DodgeAmount : VikingAwardPolarized {

        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            float value = 0;
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                // The same Evade stat serves as the divisor in the dodge-efficiency award.
                var special = gameplayStats.GetGameplayStat("Evade") as SpecialActionStats;
                if(special != null)
                {
                    value += special.triggerCount;
                }
                return value;
            }
            return 0;
        }
    }
}
