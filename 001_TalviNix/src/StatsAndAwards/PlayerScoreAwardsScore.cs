/*
 * Score entry that shows each player's award score, the "AwardsScore" counter AwardsManager writes
 * into the stats after the awards pass. GetScoreData sums that value over the player's team, or
 * over all players when teamTotal is off, to get the player's share for the bar, and scales the
 * number by multiplier. UpdateScoreData then adds the display name, colour and absolute score
 * type.
 */
using UnityEngine;
using TalviNix.StatsAndAwards;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "PlayerScore_AwardsScore", menuName = "TalviNix/Config/Scores/PlayerScore_AwardsScore")]
    public class PlayerScoreAwardsScore : PlayerScoreBase
    {
        public string localizedName;
        public Color color;
        public int multiplier = 100;
        public bool teamTotal;


        public override PlayerScoreData GetScoreData(IGameRoomPlayer gameRoomPlayer, ref PlayerStatsCollection statsCollection, int idx)
        {
            float teamValue = 0;
            float playerValue = 0;
            float maxValue = 0;

            for(int i = statsCollection.playerStats.Count - 1; i >= 0; i--)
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

            // Example with teamTotal on and team values 2, 1 and 1: the bar is 2 / 4 = 0.5 and the
            // number 2 * 100 = 200 with the default multiplier. The maxValue check leaves the bar
            // at 0 when no counted value is positive.
            PlayerScoreData outData = new PlayerScoreData
            {
                scoreIdx = idx,
                valueBar = (maxValue > 0) ? playerValue / teamValue : 0,
                valueNumber = playerValue * multiplier,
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

        public float GetPlayerValue(PlayerGameplayStats stat)
        {
            float awardsScore = 0;

            // A missing counter reads as 0.
            SpecialCounterStats counterStats = stat.GetGameplayStat("AwardsScore") as SpecialCounterStats;
            if (counterStats != null)
            {
                awardsScore += counterStats.amount;
            }

            return awardsScore;
        }
    }
}
