/*
 * Score entry for damage dealt: a player's value is the summed totalDamage of the ranged, melee,
 * rage, indirect and crit damage stats. The bar shows that value as a share of the team total, or
 * of all players' total when teamTotal is off, and the number and mvp value are the raw damage.
 */
using UnityEngine;
using TalviNix.StatsAndAwards;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "PlayerScore_DamagePercentage", menuName = "TalviNix/Config/Scores/PlayerScore_DamagePercentage")]
    public class PlayerScoreDamagePercentage : PlayerScoreBase
    {
        public string localizedName;
        public Color color;
        public bool teamTotal;

        public override PlayerScoreData GetScoreData(IGameRoomPlayer gameRoomPlayer, ref PlayerStatsCollection statsCollection, int idx)
        {
            float teamValue = 0;
            float playerValue = 0;
            float maxValue = 0;

            // Order does not matter, since only sums, the maximum and the player's own value are
            // kept; with teamTotal off every player is counted.
            for (int i = statsCollection.playerStats.Count - 1; i >= 0; i--)
            {
                if (!teamTotal || gameRoomPlayer.TeamId == statsCollection.playerStats[i].Player.TeamId)
                {
                    float tmpValue = GetPlayerValue(statsCollection.playerStats[i]);
                    if (gameRoomPlayer == statsCollection.playerStats[i].Player)
                        playerValue = tmpValue;
                    if (maxValue < tmpValue)
                        maxValue = tmpValue;

                    teamValue += tmpValue;
                }
            }

            // Example: 300 damage in a team total of 1200 gives a bar of 0.25 and a number of 300.
            // The division is guarded by teamValue > 0, so an all-zero team gives a bar of 0.
            PlayerScoreData outData = new PlayerScoreData
            {
                scoreIdx = idx,
                valueBar = (teamValue > 0) ? playerValue / teamValue : 0,
                valueNumber = playerValue,
                mvpValue = playerValue
            };

            UpdateScoreData(ref outData);

            return outData;
        }

        public override void UpdateScoreData(ref PlayerScoreData scoreData)
        {
            scoreData.localizedName = localizedName;
            scoreData.scoreType = ScoreType.absolute;
            scoreData.color = color;
        }

        /// <summary>
        /// Missing stats add nothing, so a player with none of them scores 0.
        /// </summary>
        public float GetPlayerValue(PlayerGameplayStats stat)
        {
            float totalDamage = 0;

            DamageDealtStat damageStats = stat.GetGameplayStat("RangedAttack") as DamageDealtStat;
            if(damageStats != null)
            {
                totalDamage += damageStats.totalDamage;
            }
            damageStats = stat.GetGameplayStat("MeleeAttack") as DamageDealtStat;
            if (damageStats != null)
            {
                totalDamage += damageStats.totalDamage;
            }
            damageStats = stat.GetGameplayStat("RageAttack") as DamageDealtStat;
            if (damageStats != null)
            {
                totalDamage += damageStats.totalDamage;
            }
            damageStats = stat.GetGameplayStat("IndirectDamage") as DamageDealtStat;
            if (damageStats != null)
            {
                totalDamage += damageStats.totalDamage;
            }
            damageStats = stat.GetGameplayStat("CritAttack") as DamageDealtStat;
            if (damageStats != null)
            {
                totalDamage += damageStats.totalDamage;
            }

            return totalDamage;
        }
    }
}
