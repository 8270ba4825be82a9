/*
 * Uses the damageTaken of a hero's DirectDamageTaken stat as the award value. The value is 0 when
 * the stat is missing or the player has no stats entry.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_DirectDamageTaken", menuName = "TalviNix/Config/Awards/VikingAward_DirectDamageTaken")]
    public class VikingAward_DirectDamageTaken : VikingAwardPolarized
    {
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
                // Only a DamageTakenStat is read. Any other type becomes null under the as cast
                // and counts as 0.
                DamageTakenStat damageTakenStat = gameplayStats.GetGameplayStat("DirectDamageTaken") as DamageTakenStat;
                if (damageTakenStat != null)
                {
                    value += damageTakenStat.damageTaken;
                }
                return value;
            }
            return 0;
        }
    }
}
