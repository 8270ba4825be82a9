/*
 * Totals a hero's dealt damage across five named damage stats: ranged, melee, rage, indirect and
 * critical. Missing stats add nothing, and a player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_DamageDealt", menuName = "TalviNix/Config/Awards/VikingAward_DamageDealt")]
    public class VikingAward_DamageDealt : VikingAwardPolarized
    {
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            float playerTotalDamage = 0;
            // List.Find returns the first entry for this player, or null when none exists.
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                DamageDealtStat damageStats;
                // Each stat contributes its totalDamage. Example: ranged 120, melee 80 and crit
                // 40, with the rest missing, gives 240.
                damageStats = gameplayStats.GetGameplayStat("RangedAttack") as DamageDealtStat;
                if (damageStats != null)
                {
                    playerTotalDamage += damageStats.totalDamage;
                }
                damageStats = gameplayStats.GetGameplayStat("MeleeAttack") as DamageDealtStat;
                if (damageStats != null)
                {
                    playerTotalDamage += damageStats.totalDamage;
                }
                // A stat that is not a DamageDealtStat becomes null under the as cast and is
                // skipped.
                damageStats = gameplayStats.GetGameplayStat("RageAttack") as DamageDealtStat;
                if (damageStats != null)
                {
                    playerTotalDamage += damageStats.totalDamage;
                }
                damageStats = gameplayStats.GetGameplayStat("IndirectDamage") as DamageDealtStat;
                if (damageStats != null)
                {
                    playerTotalDamage += damageStats.totalDamage;
                }
                damageStats = gameplayStats.GetGameplayStat("CritAttack") as DamageDealtStat;
                if (damageStats != null)
                {
                    playerTotalDamage += damageStats.totalDamage;
                }
                return playerTotalDamage;
            }
            return 0;
        }
    }
}
