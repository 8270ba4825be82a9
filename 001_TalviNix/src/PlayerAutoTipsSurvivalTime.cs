/*
 * Shows a prompt tip when the match countdown drops below timeLeftThreshold seconds. The routine
 * resets the stored time and subscribes to the timer's per-second countdown ticks. It waits until
 * a tick reports less than the threshold, shows the tip, then waits clearAfterSeconds. Interacting
 * with the prompt closes the tip.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;

    public class PlayerAutoTipsSurvivalTime : PlayerAutoTipsBase
    {
        public float timeLeftThreshold = 10f;
        public float clearAfterSeconds = 4f;

        /// <summary>
        /// A value of -1 means no tick has arrived yet.
        /// </summary>
        private float _timeLeft = -1f;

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
                GameManagers.Match.Timer.OnSecondsTickCountdown -= Timer_OnSecondsTickCountdown;
            }
        }

        private void Timer_OnSecondsTickCountdown(float obj)
        {
            // A tick higher than the previous one means the countdown went up, which aborts and
            // clears the hint; for example, a tick of 12 after one of 8.
            if (_timeLeft != -1f && _timeLeft < obj)
            {
                _Abort();
                _Clear();
            }

            _timeLeft = obj;
        }

        protected override void _Abort()
        {
            base._Abort();

            GameManagers.Match.Timer.OnSecondsTickCountdown -= Timer_OnSecondsTickCountdown;

            _timeLeft = -1f;
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            _timeLeft = -1f;

            GameManagers.Match.Timer.OnSecondsTickCountdown += Timer_OnSecondsTickCountdown;

            yield return new WaitUntil(() => -1f != _timeLeft && _timeLeft < timeLeftThreshold);

            _Trigger();

            yield return new WaitForSeconds(clearAfterSeconds);
        }

        protected override void _OnInteract()
        {
            base._OnInteract();

            _Close();
        }
    }
}
