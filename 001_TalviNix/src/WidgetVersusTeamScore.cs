/*
 * Shows one team's score. Initialize writes the current score and subscribes to the match's team
 * score event. The handler updates the label only for teamId, and OnDestroy unsubscribes.
 */
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class WidgetVersusTeamScore : HUDWidget
    {
        public TMP_Text score;
        public int teamId;
        private IMatchWithTeamScore _match;

        public override void Initialize()
        {
            base.Initialize();

            // Modes without team scores leave _match null, so the label is never written.
            _match = GameManagers.Match.Mode as IMatchWithTeamScore;

            if (_match != null)
            {
                score.text = _match.GetTeamScore(teamId).ToString();
                _match.OnTeamScoreUpdated += _match_OnTeamScoreUpdated;
            }
        }

        private void _match_OnTeamScoreUpdated(int arg1, int arg2)
        {
            // Updates for other teams are dropped, and so are updates arriving after the label
            // object has been destroyed.
            if (arg1 == teamId && score)
            {
                score.text = arg2.ToString();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_match != null)
            {
                _match.OnTeamScoreUpdated -= _match_OnTeamScoreUpdated;
            }
        }
    }
}
