/*
 * Raises inspector-assigned events on Run and Stop, with a trigger state that can make the action
 * fire only once until it is stopped or reset.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.Gameplay
{
    public class UnityEventAction : Action
    {
        public UnityEvent OnRun;
        public UnityEvent OnStop;
        public bool autoTrigger;
        public bool canBeRetriggered = true;

        public bool triggerState;

        /// <summary>
        /// True when retriggering is allowed, or when the action has not fired since the last Stop
        /// or reset.
        /// </summary>
        public bool CanBeTriggered { get { return canBeRetriggered || !triggerState; } }

        private void OnEnable()
        {
            // Auto-triggering happens on every enable and still follows the retrigger rule.
            if (autoTrigger)
                Run();
        }

        public void ResetTriggerState()
        {
            triggerState = false;
        }

        public override void Run()
        {
            base.Run();

            // With retriggering off, a second Run before Stop or ResetTriggerState does nothing.
            if (!canBeRetriggered && triggerState)
                return;

            triggerState = true;

            OnRun.Invoke();
        }

        public override void Stop()
        {
            base.Stop();

            // With retriggering off, OnStop fires only after a Run. With it on, every Stop fires
            // it.
            if (!canBeRetriggered && !triggerState)
                return;

            triggerState = false;

            OnStop.Invoke();
        }
    }
}
