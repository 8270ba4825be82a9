/*
 * Shows the survival countdown as a bar and as m:ss text, driven by the match timer's seconds
 * tick. Initialize subscribes and shows the mode's lifeDuration at once, and Shutdown
 * unsubscribes. Ticks update the display only while the match is in PLAY.
 */
using TMPro;
using UnityEngine;

namespace TalviNix
{

    public class WidgetSurvivalDuration : HUDWidget
    {
        public Lifebar lifeBar;

        public TMP_Text durationText;

        public override void Initialize()
        {
            base.Initialize();
            GameManagers.Match.Timer.OnSecondsTickCountdown += _OnCountdownTick;

            var mode = GameManagers.Match.Mode as ISurvivalMode;
            _OnCountdownTick(mode.SurvivalParameters.lifeDuration);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            if(GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= _OnCountdownTick;
            }
        }

        private void _OnCountdownTick(float value)
        {
            if(GameManagers.Match.GetState() == MatchManager.State.PLAY)
            {
                lifeBar.UpdateLevel(value / GameManagers.Match.Timer.CountdownDuration);
                // For example, 125 seconds gives "2:05".
                durationText.text = string.Format("{0}:{1}", (int)(value / 60), (value % 60).ToString("00"));
            }
        }
    }
}
