/*
 * Activates or deactivates the target GameObject, or this one when none is set, either at once or
 * after a delay in seconds.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class ObjectStateAction : Action
    {
        public bool state;
        public float time;

        public override void Run()
        {
            // A nonzero time first cancels any pending change, so only the latest Run takes
            // effect.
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
            StopAllCoroutines();
        }

        private IEnumerator _WaitSetState()
        {
            yield return new WaitForSeconds(time);

            _SetState();
        }

        private void _SetState()
        {
            // Coroutines halt when their GameObject is deactivated, so a delayed change only
            // happens if this object stays active until it fires.
            if (target)
                target.SetActive(state);
            else
                gameObject.SetActive(state);
        }
    }
}
