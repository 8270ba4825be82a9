/*
 * Drives a hero's surfboard visuals. It mirrors ability, attack-phase and animation-event changes
 * from the HeroGeometry base onto a separate board animator, and switches surfing on or off.
 * Surfing is on while the ability is in use or the attack phase is 2 or 3. It goes off on death or
 * when mega damage begins. SetSurfingStatus is the single switch: it starts or stops the loop
 * sound and wave particles, then launches a coroutine that lifts or lowers the hero's transform
 * while scaling the board by a curve of its height.
 */
using TalviNix.Assets;
using System.Collections;
using UnityEngine;

namespace TalviNix.Utils
{
    public class SurferHeroGeometry : HeroGeometry
    {
        [Header("Surfboard Referennces")]
        public Animator boardAnimator;
        public GameObject surfBoard;
        public ParticleSystem waveParticles;
        public ParticleSystem abilityRunningParticles;
        public AudioSource surfLoopSound;

        /// <summary>
        /// Smooth time passed to Vector3.SmoothDamp, so roughly how many seconds a raise or lower
        /// takes.
        /// </summary>
        public float surfRaiseTime = .5f;
        /// <summary>
        /// Local height the hero's own transform is lifted to while surfing; the routine actually
        /// aims 0.2 above it.
        /// </summary>
        public float surfRaiseHeight = 5f;
        [Space]
        [Header("Surfboard Paramters")]
        public AnimationCurve surfboardEnlargementCurve;

        /// <summary>
        /// Only one raise or lower routine runs at a time; SetSurfingStatus stops the previous one
        /// before starting another.
        /// </summary>
        private Coroutine _boardRaiseRoutine;
        private bool _surfing;
        /// <summary>
        /// Last phase reported to _OnAttackPhaseChanged; the ability setter reads it to decide
        /// whether ending the ability may drop the board.
        /// </summary>
        private int _attackPhase;

        public bool BoardUp { get { return _surfing; } }

        public override bool AbilityUnderUse
        {
            get { return base.AbilityUnderUse; }
            protected set
            {
                // Side effects run only when the value actually changes, but the base setter is
                // called every time.
                if (value != _abilityUnderUse)
                {
                    if (value)
                    {
                        if (abilityRunningParticles)
                        {
                            abilityRunningParticles.Play(true);
                        }
                        SetSurfingStatus(true);
                    }
                    else
                    {
                        // At attack phase 2 or above the board is left up here; it comes down once
                        // _OnAttackPhaseChanged reports a phase other than 2 or 3 while the
                        // ability is off.
                        if (_attackPhase < 2)
                        {
                            SetSurfingStatus(false);
                        }
                        if (abilityRunningParticles)
                        {
                            abilityRunningParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        }
                    }

                    boardAnimator.SetBool(param_abilitySpecial_underUse, value);
                }
                base.AbilityUnderUse = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Board starts hidden and at 0.01 scale, so the first raise grows it from almost
            // nothing.
            surfBoard.gameObject.SetActive(false);
            surfBoard.transform.localScale = Vector3.one * 0.01f;
        }

        /// <summary>
        /// Calls that repeat the current state return early, so the sound and particles are not
        /// restarted and the running routine is kept.
        /// </summary>
        public void SetSurfingStatus(bool active)
        {
            if (_surfing == active)
            {
                return;
            }

            _surfing = active;

            if (_surfing)
            {
                surfLoopSound.Play();
                waveParticles.Play(true);

                // The board is enabled at once when raising, but only disabled at the end of the
                // lowering routine, so it can visibly shrink first.
                surfBoard.gameObject.SetActive(true);
            }
            else
            {
                surfLoopSound.Stop();
                waveParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            // Stopping the old routine lets a lower interrupt an unfinished raise; the new routine
            // continues from the current height.
            if (_boardRaiseRoutine != null)
            {
                StopCoroutine(_boardRaiseRoutine);
            }
            _boardRaiseRoutine = StartCoroutine(_BoardRaiseRoutine(active));
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            _attackPhase = phase;
            base._OnAttackPhaseChanged(phase);

            // Phases 2 and 3 force the board up; any other phase lowers it unless the ability is
            // still in use.
            if (phase == 2 || phase == 3)
            {
                SetSurfingStatus(true);
            }
            else if (!AbilityUnderUse)
            {
                SetSurfingStatus(false);
            }
        }

        /// <summary>
        /// Forwards the hero's animation events to the board animator, so the board follows the
        /// same evade, attack, rage, combo and movement states.
        /// </summary>
        public override void AnimationEventHandler(int eventId, IEventData data)
        {
            base.AnimationEventHandler(eventId, data);
            AnimationEvent evt = (AnimationEvent)eventId;

            switch (evt)
            {
                case AnimationEvent.Evade:
                    boardAnimator.SetFloat(param_horizontal, _evadeX);
                    boardAnimator.SetFloat(param_vertical, _evadeY);
                    if (_evading)
                    {
                        // Clearing the opposite trigger first keeps a stale trigger from firing
                        // later; the evade start picks one of two variants by a coin flip.
                        boardAnimator.ResetTrigger(param_evade_end);
                        boardAnimator.SetTrigger(Random.Range(0f, 1f) > 0.5f ? param_evade_0 : param_evade_1);
                    }
                    else
                    {
                        boardAnimator.ResetTrigger(param_evade_0);
                        boardAnimator.ResetTrigger(param_evade_1);
                        boardAnimator.SetTrigger(param_evade_end);
                    }
                    break;
                case AnimationEvent.Die:
                    SetSurfingStatus(false);
                    break;
                case AnimationEvent.MegaDamage:
                    // data is read as BoolEventData; a true value means mega damage has begun,
                    // which drops the board.
                    if (((BoolEventData)data).value)
                    {
                        SetSurfingStatus(false);
                    }
                    break;
                case AnimationEvent.PrimaryAttack:
                    if (_attacking)
                    {
                        boardAnimator.SetTrigger(param_primaryAttackHeavy);
                    }
                    break;
                case AnimationEvent.HeavyAttack:
                    if (_attacking)
                    {
                        boardAnimator.SetTrigger(param_primaryAttackHeavy);
                    }
                    break;
                case AnimationEvent.RageLevel1:
                    if (_rageLvl1)
                    {
                        boardAnimator.ResetTrigger(param_rageLevel1_end);
                        boardAnimator.SetTrigger(param_rageLevel1_start);
                    }
                    else
                    {
                        boardAnimator.ResetTrigger(param_rageLevel1_start);
                        boardAnimator.SetTrigger(param_rageLevel1_end);
                    }
                    break;

                case AnimationEvent.RageLevel2:
                    if (_rageLvl2)
                    {
                        boardAnimator.ResetTrigger(param_rageLevel2_end);
                        boardAnimator.SetTrigger(param_rageLevel2_start);
                    }
                    else
                    {
                        boardAnimator.ResetTrigger(param_rageLevel2_start);
                        boardAnimator.SetTrigger(param_rageLevel2_end);
                    }
                    break;
                case AnimationEvent.ComboLevel:
                    boardAnimator.SetInteger(param_combo_level, ComboLevel);
                    break;
                case AnimationEvent.MegaDamageExit:
                    // On leaving mega damage the board comes back only if the ability is still in
                    // use.
                    if (((BoolEventData)data).value)
                    {
                        if (AbilityUnderUse)
                        {
                            SetSurfingStatus(true);
                        }
                    }
                    break;
                case AnimationEvent.CurrentVelocityUpdate:
                    boardAnimator.SetFloat(param_horizontal, _currentWalkVelocity.x);
                    boardAnimator.SetFloat(param_vertical, _currentWalkVelocity.y);
                    // Walk speed is 80% of the desired speed but never below 1: a desired
                    // magnitude of 2 gives 1.6, and 0.5 gives 1.
                    boardAnimator.SetFloat(param_walkSpeed, Mathf.Max(1f, _desiredWalkVelocity.magnitude * .8f));
                    break;
            }
        }

        private IEnumerator _BoardRaiseRoutine(bool boardActive)
        {
            Vector3 _refVel = Vector3.zero;
            // Targets sit 0.2 beyond each end, e.g. surfRaiseHeight 5 gives 5.2 up and -0.2 down.
            Vector3 _maxHeight = Vector3.up * (surfRaiseHeight + 0.2f);
            Vector3 _minHeight = -Vector3.up * 0.2f;
            Vector3 _targetHeight = (boardActive ? _maxHeight : _minHeight);
            float t = 0;
            // The loop ends once y is within 0.1 of the target; SmoothDamp also pulls local x and
            // z toward zero.
            while (Mathf.Abs(transform.localPosition.y - _targetHeight.y) > 0.1)
            {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, _targetHeight, ref _refVel, surfRaiseTime);
                t += Time.deltaTime;
                // Scale follows normalised height: with the -0.2 to 5.2 range, y = 2.5 gives (2.5
                // + 0.2) / 5.4 = 0.5 as the curve input.
                surfBoard.transform.localScale = Vector3.one * surfboardEnlargementCurve.Evaluate(Mathf.InverseLerp(_minHeight.y, _maxHeight.y, transform.localPosition.y));
                yield return null;
            }
            // Snaps to the exact target, since the loop stops up to 0.1 short.
            transform.localPosition = (boardActive ? _maxHeight : _minHeight);
            if (!boardActive)
            {
                surfBoard.gameObject.SetActive(false);
            }
            transform.localPosition = _targetHeight;
        }
    }
}
