/*
 * Enables or disables every listed Behaviour, either at once or after a delay in seconds.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class BehaviourStateAction : Action
    {
        public Behaviour[] behaviours;
        public bool state;
        public float time;

        public override void Run()
        {
            // A nonzero time, for example 2, first cancels any pending change and then starts a
            // new 2-second wait, so repeated Runs restart the timer instead of stacking.
            if (time != 0f)
            {
                Stop();
                StartCoroutine(_WaitSetState());
            }
            else
            {
                _SetState();
            }
        }

        public override void Stop()
        {
            base.Stop();
            // Cancels a pending delayed state change.
            StopAllCoroutines();
        }

        private IEnumerator _WaitSetState()
        {
            yield return new WaitForSeconds(time);

            _SetState();
        }

        private void _SetState()
        {
            for (int i = 0; i < behaviours.Length; i++)
            {
                behaviours[i].enabled = state;
            }
        }
    }
}
