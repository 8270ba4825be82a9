/*
 * Spinning variant of the damage hazard, where Playing starts a spin routine instead of switching
 * the damage area straight on. The routine resets the spinner's rotation, waits spinDelay, enables
 * damage for the first sequence step's play time, then returns to Paused and hides the map rim.
 * SetState always turns damage off and stops the previous spin, so only one spin is active at a
 * time. Play bypasses the base sequence coroutine.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class DamageOverTimeActor_Spinning : DamageOverTimeActor
    {
        public SimpleRotate spinningObject; // The object that is spinning to deal the damages
        public float spinDelay;             // How much time to spin

        // rotation optimisation
        private Quaternion _initialRotation;
        /// <summary>
        /// Handle of the active spin, kept so a new state can cancel it.
        /// </summary>
        private Coroutine _spinRoutine;

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            _initialRotation = spinningObject.transform.localRotation;
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void SetState(RunState newState)
        {
            // Broadcasts first; damage is switched on only later, inside SpinRoutine.
            _controlEventsChannel.TriggerEvent(e_state, new IntEventData((int)newState));

            damageArea.SetActive(false);

            if (_spinRoutine != null)    StopCoroutine(_spinRoutine);

            if (newState == DamageOverTimeActor.RunState.Playing)
                _spinRoutine = StartCoroutine(SpinRoutine());
        }

        protected IEnumerator SpinRoutine()
        {
            spinningObject.transform.localRotation = _initialRotation;

            if (spinDelay > 0f)
                yield return new WaitForSeconds(spinDelay);

            damageArea.SetActive(true);

            // Requires dotSequence to have at least one element.
            yield return new WaitForSeconds(dotSequence[0].play);

            damageArea.SetActive(false);

            // Go back to Pause state
            SetState(RunState.Paused);

            _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
        }

        #endregion

        #region IBossActivable Members

        public override void Play()
        {
            _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);

            SetState(RunState.Playing);
        }

        #endregion
    }
}
