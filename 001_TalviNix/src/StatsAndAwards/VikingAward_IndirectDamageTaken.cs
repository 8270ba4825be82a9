/*
 * Totals a hero's indirect damage taken, adding the damageTaken of the HazardsDamageTaken and
 * MinionDamageTaken stats. Missing stats add nothing, and a player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_IndirectDamageTaken", menuName = "TalviNix/Config/Awards/VikingAward_IndirectDamageTaken")]
    public class VikingAward_IndirectDamageTaken : VikingAwardPolarized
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
                // Only DamageTakenStat instances are read. Other types become null under the as
                // cast and are skipped.
                DamageTakenStat damageTakenStat = gameplayStats.GetGameplayStat("HazardsDamageTaken") as DamageTakenStat;
                if (damageTakenStat != null)
                {
                    value += damageTakenStat.damageTaken;
                }
                // Example: 30 from hazards and 45 from minions gives 75.
                damageTakenStat = gameplayStats.GetGameplayStat("MinionDamageTaken") as DamageTakenStat;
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
