/*
 * Score entry for deaths: the value is the trigger count of the player's "Deaths" stat, shown as a
 * number and as a share of the team's deaths, or of all players' deaths when teamTotal is off.
 */
using UnityEngine;
using TalviNix.StatsAndAwards;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "PlayerScore_DeathsCount", menuName = "TalviNix/Config/Scores/PlayerScore_DeathsCount")]
    public class PlayerScoreDeathsCount : PlayerScoreBase
    {
        public string localizedName;
        public Color color;
        public bool teamTotal;


        public override PlayerScoreData GetScoreData(IGameRoomPlayer gameRoomPlayer, ref PlayerStatsCollection statsCollection, int idx)
        {
            float teamValue = 0;
            float playerValue = 0;
            float maxValue = 0;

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

            // Example: 3 of a team's 6 deaths give a bar of 0.5. mvpValue is negated, here -3, so
            // a larger mvpValue means fewer deaths. The bar stays 0 when no counted player has a
            // positive value.
            PlayerScoreData outData = new PlayerScoreData
            {
                scoreIdx = idx,
                valueBar = (maxValue > 0) ? playerValue / teamValue : 0,
                valueNumber = playerValue,
                mvpValue = -playerValue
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

        public float GetPlayerValue(PlayerGameplayStats stat)
        {
            float killCount = 0;

            // A missing stat counts as 0 deaths.
            SpecialActionStats actionStats = stat.GetGameplayStat("Deaths") as SpecialActionStats;
            if (actionStats != null)
            {
                killCount += actionStats.triggerCount;
            }

            return killCount;
        }
    }
}
