/*
 * Shows a prompt tip once the match stopwatch passes timeSpentThreshold seconds. The routine
 * subscribes to the timer's per-second stopwatch ticks, keeps the latest value and waits until it
 * exceeds the threshold. It then shows the tip and waits abortAndClearAfterSeconds. Interacting
 * with the prompt aborts and clears the hint, and abort and destroy both unsubscribe from the
 * ticks.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;

    public class PlayerAutoTipsTimeSpent : PlayerAutoTipsBase
    {
        public float timeSpentThreshold = 10f;
        public float abortAndClearAfterSeconds = 4f;

        private float _timeSpent;

        protected override void Start()
        {
            base.Start();

            parameters.promptFunctionality = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickStopwatch -= Timer_OnSecondsTickStopwatch;
            }
        }

        protected override void _Abort()
        {
            base._Abort();

            GameManagers.Match.Timer.OnSecondsTickStopwatch -= Timer_OnSecondsTickStopwatch;

            _timeSpent = 0f;
        }

        private void Timer_OnSecondsTickStopwatch(float obj)
        {
            _timeSpent = obj;
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Match.Timer.OnSecondsTickStopwatch += Timer_OnSecondsTickStopwatch;

            // The comparison is strict, so with the default of 10 a tick of exactly 10 does not
            // show the tip.
            yield return new WaitUntil(() => timeSpentThreshold < _timeSpent);

            _Trigger();

            yield return new WaitForSeconds(abortAndClearAfterSeconds);
        }

        protected override void _OnInteract()
        {
            base._OnInteract();

            _Abort();
            _Clear();
        }
    }
}
