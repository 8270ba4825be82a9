/*
 * Bow weapon that draws an arrow, charges it, and fires it, all driven by animator events. Setup
 * places a copy of the hero's custom projectile in arrowHolder and hides it. A three-point
 * LineRenderer forms the bow string. While an arrow is held, _ReloadRoutine pulls the string's
 * middle point to the arrow every frame, and _DropArrow snaps the string straight again.
 * BeginCharge stores the charge start time. The LaunchChargedArrow event then fires either a
 * full-charge heavy launch or a quantized partial charge through ChargedArrowLaunch. Attack-phase
 * changes clear the charge flags and movement roots, and _ArrowRelease chooses between a charged
 * and a plain release.
 */
using System.Collections;
using UnityEngine;
using Bolt;
using TalviNix.Utils;

namespace TalviNix {
    public class HeroWeapon_Bow : HeroWeapon_Ranged {
        public ParticleSystem fireArrowChargeFx;
        public ParticleSystem fireArrowLaunchFx;
        [Header("Visual Flavor")]
        public Transform arrowHolder;

        public LineRenderer bowString;

        public Transform stringUp;
        public Transform stringDown;
        
        public float overchargeTime = 1.0f;
        public int overchargeStepsCount = 5;

        /// <summary>
        /// _charged is set on BeginCharge and cleared on launch, release, phase 0 or phase 1.
        /// _fullCharge is set by the FullCharge event. _halfCharge is not read anywhere here.
        /// </summary>
        private bool _charged, _fullCharge, _halfCharge;
        /// <summary>
        /// Set when the arrow is released before it is charged. While it is true, a late FullCharge
        /// event is ignored, until BeginCharge clears it.
        /// </summary>
        private bool _beginSoftArrowLaunch;
        private float _chargedTime;
        
        private bool _leftHold;
        private bool _arrowHold;
        /// <summary>
        /// Holds the arrow's direction, position and charge level in data[0..6] for the
        /// charged-shot item event.
        /// </summary>
        private AvatarItem.EffectParamsEventData _chargedArrowData = new AvatarItem.EffectParamsEventData(0, 7);
        /// <summary>
        /// String points in bow-string local space: [0] top, [1] nock, [2] bottom. At rest the nock
        /// sits on the top point, so the string draws as one straight line.
        /// </summary>
        private Vector3[] _bowStringPoints = new Vector3[3];

        private Coroutine _reloadArrowRoutine;
        
        public override void Setup(Avatar avatar) {
            base.Setup(avatar);

            _AttachBowString();

            // Hides the bow holder's existing child and puts an instance of the hero's custom
            // projectile in its place.
            arrowHolder.GetChild(0).gameObject.SetActive(false);
            GameObject arrow = Instantiate(_heroGeo.CustomProjectile);
            arrow.transform.SetParent(arrowHolder);
            arrow.transform.Defaults();
            arrow.gameObject.SetActive(true);

            // The holder rides on the right weapon slot, so the held arrow follows the drawing
            // hand. It stays hidden until _HoldArrow.
            arrowHolder.SetParent(_heroGeo.rightWeaponSlot);
            arrowHolder.Defaults(true, true, false);
            arrowHolder.gameObject.SetActive(false);
        }

        public override bool GetActiveDamage(out DamageType dmgType) {
            if (_heavyAttack) {
                // A heavy attack deals damage only in phase 3, as SecondaryAttack. In other heavy
                // phases it reports PrimaryAttack but returns false.
                bool damaging = _localAttackPhase == 3;
                dmgType = damaging ? DamageType.SecondaryAttack : DamageType.PrimaryAttack; 
                return damaging;
            }
            return base.GetActiveDamage(out dmgType);
        }

        private  void _AttachBowString() {
            // Find bow string;
            TransformsCollection collection = WeaponGeometry.GetComponentInChildren<TransformsCollection>();
            // Looks the string parts up by name in the weapon geometry's TransformsCollection.
            // This runs again lazily whenever bowString is null.
            bowString = collection.GetTransform("BowString").GetComponent<LineRenderer>();

            stringUp = collection.GetTransform("stringUp");
            stringDown = collection.GetTransform("stringDown");
            bowString.positionCount = 3;
            _bowStringPoints[0] = bowString.transform.InverseTransformPoint(stringUp.position);
            _bowStringPoints[1] = bowString.transform.InverseTransformPoint(stringUp.position);
            _bowStringPoints[2] = bowString.transform.InverseTransformPoint(stringDown.position);
            bowString.SetPositions(_bowStringPoints);
        }

        public override void OnAnimatorEvent(string name) {
            base.OnAnimatorEvent(name);
            if (name.Equals("LaunchSpecial")) {
                _DropArrow();
                return;
            }
            
            if (name.Equals("Launch")) {
                _DropArrow();
                return;
            }

            // The Reload events make the held arrow aim at the left- or right-hand hit-fx position
            // (see _ReloadRoutine).
            if (name.Equals("ReloadLeft")) {
                _HoldArrow();
                _leftHold = true;
                return;
            }
            if (name.Equals("ReloadRight")) {
                _HoldArrow();
                _leftHold = false;
                return;
            }

            if (name.Equals("FullCharge")) {
                // Skipped when the arrow was already released early (_beginSoftArrowLaunch), so
                // the full-charge flash and effect never play after release.
                if (!_beginSoftArrowLaunch) {
                    if (_avatar.IsLocalPlayer)
                        WeaponFlash = true;
                    fireArrowChargeFx.Play();
                    _fullCharge = true;
                }
                return;
            }

            if (name.Equals("BeginCharge")) {
                if (_avatar.IsLocalPlayer)
                    MovementRoot = true;
                _beginSoftArrowLaunch = false;
                _charged = true;
                // Start time for the charge level that ChargedArrowLaunch computes.
                _chargedTime = Time.time;
                // Stops any launch flames left over from a previous full-charge shot.
                fireArrowLaunchFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                return;
            }

            if (name.Equals("LaunchChargedArrow")) {
                _DropArrow();
                if (_fullCharge) {
                    fireArrowLaunchFx.Play();
                }
                // Only the local player spawns the projectile. A full charge fires as a heavy
                // simple launch. Anything less sends the quantized charge level.
                if (_avatar.IsLocalPlayer) {
                    if (_fullCharge)
                        LaunchSimple(false, true);
                    else
                        ChargedArrowLaunch();
                }
                _charged = false;
                _fullCharge = false;
            }
        }
        
        protected void _HoldArrow() {
            // Guard so a second reload event cannot start a second string-pulling coroutine.
            if (_arrowHold) return;
            _arrowHold = true;
            arrowHolder.gameObject.SetActive(true);
            _reloadArrowRoutine = StartCoroutine(_ReloadRoutine());
        }
        
        protected void _DropArrow() {
            if (!_arrowHold) return;
            _arrowHold = false;
            
            // The routine must be stopped before the string is reset, or its next frame would pull
            // the nock back to the hidden arrow.
            if (_reloadArrowRoutine != null) StopCoroutine(_reloadArrowRoutine);
            
            if (bowString == null) _AttachBowString();
            
            _bowStringPoints[0] = bowString.transform.InverseTransformPoint(stringUp.position);
            _bowStringPoints[1] = bowString.transform.InverseTransformPoint(stringUp.position);
            _bowStringPoints[2] = bowString.transform.InverseTransformPoint(stringDown.position);
            bowString.SetPositions(_bowStringPoints);
            
            arrowHolder.gameObject.SetActive(false);
        }

        protected override void _OnAttackPhaseChanged(int phase) {
            base._OnAttackPhaseChanged(phase);
            
            // The local player mirrors the phase into the controller, which other input rules
            // read.
            if (_avatar.IsLocalPlayer) _controller.ComboPhase = phase;
            
            // Phase 0 is idle. It drops the arrow, clears the charge, and stops both attack
            // actions.
            if (phase == 0) {
                _DropArrow();
                _charged = false;
                _fullCharge = false;
                StopAction((int)WeaponAction.HeavyAttack);
                StopAction((int)WeaponAction.Attack);
            } else if (phase == 1) {
                _charged = false;
                _fullCharge = false;
            } else if (phase == 2) {
                if (_avatar.IsLocalPlayer) WeaponFlash = true;
            }
            
            fireArrowChargeFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            
            // Phase 3 is the damaging heavy phase (see GetActiveDamage), so roots stay active only
            // there. Every other phase releases movement, rotation and evade.
            if (_avatar.IsLocalPlayer && phase != 3) {
                MovementRoot = false;
                WeaponFlash = false;
                RotationRoot = false;
                EvadeRoot = false;
            }
        }

        public override bool CanBeInterruptedBy(int actionId) {
            switch ((WeaponAction)actionId) {
                case WeaponAction.Attack:
                    return !IsActionPlaying((int)WeaponAction.Attack) && 
                           !IsActionPlaying((int) WeaponAction.HeavyAttack) &&
                           !_rageAttack;
                case WeaponAction.HeavyAttack:
                    return !IsActionPlaying((int) WeaponAction.HeavyAttack) && 
                           !_rageAttack;
                // A charged heavy shot can be interrupted by the reset action only while the
                // charge is held. PlayAction then turns that reset into an arrow release.
                case WeaponAction.HeavyAttackReset:
                    return IsActionPlaying((int) WeaponAction.HeavyAttack) && _charged &&
                           !_rageAttack;
                case WeaponAction.AttackReset:
                    // A light-attack reset is allowed only once a combo level is active on the
                    // hero geometry.
                    return IsActionPlaying((int)WeaponAction.Attack) && _heroGeo.ComboLevel != 0 &&
                           !_rageAttack;
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        public override bool IsActionPlaying(int actionId) {
            switch ((WeaponAction)actionId) {
                case WeaponAction.HeavyAttack:
                    // Phases 2 and above count as a heavy attack, and phase 1 counts as a light
                    // attack. Either the phase or the base flag is enough.
                    return _localAttackPhase > 1 || _heavyAttack;
                case WeaponAction.Attack:
                    return _localAttackPhase == 1 || _attack;
                default:
                    return base.IsActionPlaying(actionId);
            }
        }

        public override void PlayAction(int actionId) {
            switch ((WeaponAction)actionId) {
                case WeaponAction.HeavyAttackReset:
                    // HeavyAttackReset is handled here alone and never reaches base.PlayAction. It
                    // only releases the arrow, and only on the local player.
                    if (_avatar.IsLocalPlayer) _ArrowRelease();
                    break;
                case WeaponAction.HeavyAttack:
                    // Starting a heavy attack cancels any light attack first, so the two never run
                    // together.
                    StopAction((int)WeaponAction.Attack);
                    base.PlayAction(actionId);
                    break;
                default:
                    base.PlayAction(actionId);
                    break;
            }
        }

        protected override IEnumerator _RageAttackRoutine(HeroRageLevel rageLevel) {
            return base._RageAttackRoutine(rageLevel);
        }

        protected virtual IEnumerator _ReloadRoutine() {
            while (_arrowHold) {
                yield return null;
                
                if (bowString == null) _AttachBowString();
                
                // Turns the arrow toward the chosen hand's hit-fx position. The nock point then
                // follows arrowHolder.position, which bends the string toward the drawing hand.
                arrowHolder.transform.LookAt(_leftHold ? _heroGeo.leftWepHitFxPos : _heroGeo.rightWepHitFxPos);
                
                _bowStringPoints[0] = bowString.transform.InverseTransformPoint(stringUp.position);
                _bowStringPoints[1] = bowString.transform.InverseTransformPoint(arrowHolder.position);
                _bowStringPoints[2] = bowString.transform.InverseTransformPoint(stringDown.position);
                bowString.SetPositions(_bowStringPoints);
            }
        }

        protected override IEnumerator _AttackRoutine() {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.Light));
            yield break;
        }

        protected override IEnumerator _HeavyAttackRoutine() {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.Heavy));
            yield break;
        }

        protected override IEnumerator _ResetRoutine() {
            // If the shot is already charged, a reset releases it at once instead of waiting for
            // the combo timeout.
            if (_charged) {
                _ArrowRelease();
                yield break;
            }
            
            // Real-time wait, so the delay is not affected by time scale.
            yield return new WaitForSecondsRealtime(comboResetDelay);

            // Wait for finished
            if (_controller.PrimaryAttack) {
                yield break;
            }
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.SingleAttackEnded));
        }

        public override void StopAction(int actionId) {
            base.StopAction(actionId);
            if (actionId == (int) WeaponAction.Attack && _avatar.IsLocalPlayer) {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.None));
            }
        }

        private void _ArrowRelease() {
            if (_charged) {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int) HeroAttackActions.LaunchCharged));
                _charged = false;
            }
            else {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int) HeroAttackActions.SingleAttackEnded));
                // An early, uncharged release is remembered so the FullCharge event that follows
                // is ignored.
                _beginSoftArrowLaunch = true;
            }
        }

        protected void ChargedArrowLaunch() {
            int i = 0;
            _chargedArrowData.data[i++] = _avatar.transform.forward.x;
            _chargedArrowData.data[i++] = _avatar.transform.forward.y;
            _chargedArrowData.data[i++] = _avatar.transform.forward.z;
            
            // Position
            _chargedArrowData.data[i++] = WeaponGeometry.position.x;
            _chargedArrowData.data[i++] = WeaponGeometry.position.y;
            _chargedArrowData.data[i++] = WeaponGeometry.position.z;
            
            // Charge time
            var chargedTime = Mathf.Clamp01((Time.time - _chargedTime) / overchargeTime) * overchargeStepsCount;
            chargedTime = Mathf.Floor(chargedTime) / overchargeStepsCount;
            _chargedArrowData.data[i++] = chargedTime;
            // The command id tells the bow's effect handler to spawn a charged arrow from these
            // parameters.
            _chargedArrowData.commandId = HeroWeaponEffect_Bow.c_weaponAttackLaunchCharged;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _chargedArrowData);
        }
    }
}
