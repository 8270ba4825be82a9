/*
 * Fills one leaderboard row with a player's name, formatted score and rank. The score format comes
 * from the active tournament's scoreValueType, so a tournament must be active when Setup runs.
 */
using PlayFab.ClientModels;
using TalviNix.StatsAndAwards;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using static TalviNix.StatsAndAwards.TournamentRulesDataToken;

namespace TalviNix.UI
{
    public class Leaderboard_Entry : MonoBehaviour
    {
        [Header("References")]
        public TMP_Text scoreText;
        public TMP_Text nameText;
        public TMP_Text rankText;

        public void Setup(PlayerLeaderboardEntry entry)
        {
            scoreText.text = _GetScoreDisplay(entry.StatValue, (ScoreDisplayType)GameManagers.PlayFab.ActiveTournament.scoreValueType);
            nameText.text = entry.DisplayName;
            
            // A zero score counts as unranked and shows "-", matching the score text. Position is
            // zero-based, so Position 0 shows as 1.
            if (entry.StatValue == 0)
            {
                rankText.text = "-";
            }
            else
            {
                rankText.text = (entry.Position + 1).ToString();
            }
        }

        private string _GetScoreDisplay(int scoreValue, ScoreDisplayType scoreDisplayType)
        {
            if (scoreValue == 0)
            {
                return "-";
            }

            string ret = scoreValue.ToString();

            switch (scoreDisplayType)
            {
                case ScoreDisplayType.Time:
                    // The score is in seconds and is shown as minutes:seconds, e.g. 125 gives
                    // "2:05".
                    ret = $"{scoreValue / 60}:{scoreValue % 60:00}";
                    break;
                case ScoreDisplayType.KD_Ratio:
                    // Ratios are stored multiplied by 100, so 250 gives "2.50". Any other display
                    // type shows the plain integer.
                    ret = ((float)scoreValue / 100).ToString("0.00");
                    break;
                case ScoreDisplayType.Kills_RatioPercent:
                    ret = ((float)scoreValue / 100).ToString("0.00");
                    break;
            }

            return ret;
        }
    }
}
