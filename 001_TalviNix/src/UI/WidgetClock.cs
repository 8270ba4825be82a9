/*
 * Shows match time as mm:ss. Initialize subscribes to the match state change and both timer tick
 * events. On each state change, the updateTypes entries whose matchState equals the new state
 * decide whether stopwatch ticks, countdown ticks, both or neither update the text. OnDestroy
 * removes the subscriptions if the match manager still exists.
 */
using UnityEngine;
using TMPro;

namespace TalviNix.UI
{
    public class WidgetClock : HUDWidget
    {
        /// <summary>
        /// Pairs a match state with the tick type the clock should show during it.
        /// </summary>
        [System.Serializable]
        public struct ClockUpdateType
        {
            public enum TimerType { stopwatch, coutdown }
            public TimerType timerType;
            public MatchManager.State matchState;
        }

        [Header("References")]
        public TMP_Text timerText;

        [Header("Parameters")]
        public ClockUpdateType[] updateTypes;

        private bool _countdownListener = false;
        private bool _stopwatchListener = false;

		public override void Initialize()
        {
            base.Initialize();
			GameManagers.Match.OnStateChanged += Match_OnStateChanged;
			GameManagers.Match.Timer.OnSecondsTickCountdown += Timer_OnSecondsTickCountdown;
			GameManagers.Match.Timer.OnSecondsTickStopwatch += Timer_OnSecondsTickStopwatch;

            timerText.text = string.Format("00:00");
		}

		private void Timer_OnSecondsTickStopwatch(float time)
        {
            if (!_stopwatchListener)
                return;

			// Rounded to whole seconds, then split into minutes and seconds: 125.4 gives 125,
			// shown as "02:05". D2 only sets a minimum width, so 100 minutes or more show three
			// digits.
			int rounded = Mathf.RoundToInt(time);
            timerText.text = string.Format("{0:D2}:{1:D2}", rounded / 60, rounded % 60);
		}

		private void Timer_OnSecondsTickCountdown(float time)
		{
			if (!_countdownListener)
				return;

			int rounded = Mathf.RoundToInt(time);
			timerText.text = string.Format("{0:D2}:{1:D2}", rounded / 60, rounded % 60);
		}

		private void Match_OnStateChanged(MatchManager.State state)
		{
            // Both listeners are cleared first, so a state with no matching entry leaves the last
            // text frozen.
            _countdownListener = false;
            _stopwatchListener = false;
            for (int i = updateTypes.Length-1; i >=0; --i)
            {
                if (updateTypes[i].matchState != state)
                    continue;

                switch (updateTypes[i].timerType)
                {
                    case ClockUpdateType.TimerType.stopwatch:
                        _stopwatchListener = true;
                        break;
                    case ClockUpdateType.TimerType.coutdown:
                        _countdownListener = true;
                        break;
                }
            }
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
				GameManagers.Match.Timer.OnSecondsTickCountdown -= Timer_OnSecondsTickCountdown;
				GameManagers.Match.Timer.OnSecondsTickStopwatch -= Timer_OnSecondsTickStopwatch;
			}
        }
    }
}
