/*
 * Runs its action list repeatedly at random intervals, or only once when looping is off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class TimedActionInitiator : ActionInitiator
    {
        public float minTimer = 20f;
        public float maxTimer = 50f;
        public float waitTimer = 10f;
        public bool looping = true;

        private void OnEnable()
        {
            // Each enable starts another loop of the coroutine.
            StartCoroutine(_TriggerActions());
        }

        private IEnumerator _TriggerActions()
        {
            do
            {
                // The float overload picks a value between minTimer and maxTimer. With waitTimer
                // added after each run, the defaults give gaps of 30 to 60 seconds between runs.
                float timeTillNextAct = Random.Range(minTimer, maxTimer);

                yield return new WaitForSeconds(timeTillNextAct);

                Run();

                yield return new WaitForSeconds(waitTimer);
            } while (looping);
        }
    }
}
