/*
 * Crossbow weapon that loads bolts one at a time and fires them all at once as a spread shot that
 * pushes the hero backwards. Ammo holds the loaded count, clamped to the weapon's max charge. On
 * the local player it also drives the max-charge flash, a vibration, and a broadcast item event,
 * and remote copies apply that event through ItemEffectEventHandler. GeometryAmmo shows the count
 * as visible bolt transforms and follows animator events on every client. The spread shot sends
 * the bolt count and aim as an item event, then runs a recoil coroutine. That coroutine locks the
 * controller through paired flag counters while it moves the hero backwards along a curve.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using Bolt;
using TalviNix.Utils;

namespace TalviNix {
    public class HeroWeapon_Crossbow : HeroWeapon_Ranged, IAmmoHolder {
        /// <summary>
        /// Backing field of GeometryAmmo, the number of bolt transforms currently shown.
        /// </summary>
        public int _geoAmmo;

        [Header("Recoil")] 
        public AnimationCurve recoilCurve;
        public AnimationCurve recoilCurveAmmo;
        /// <summary>
        /// Recoil ends early once its speed drops below this value.
        /// </summary>
        public float minimumVelocity = 5.0f;
        
        [Header("Ammo")]
        public string[] ammoChargeTransforms;

        private HeroBehaviour_Evade _evadeBeh;
        private HeroBehaviour_Gatling _gatlingBeh;
        private Coroutine _recoilRoutine;
        private Transform _arrowHolder;
        private HeroHud_AllStats _hudAllStats;
        
        private int _currentAmmo;
        private bool _recoiling;
        private bool _arrowHeld;
        private int _maxAmmo;
        private bool _dodgeAttackRunning;
        private float _dodgeAttackReadyTime;
        
        private AvatarItem.EffectParamsEventData _spreadShotEventData = new AvatarItem.EffectParamsEventData(1, 6);
        private AvatarItem.EffectParamsEventData _ammoUpdateData = new AvatarItem.EffectParamsEventData(1, 0);
        /// <summary>
        /// Item-event command id that carries the ammo count to remote copies.
        /// </summary>
        public const ushort c_ammoCountUpdate = 91;

        public bool Recoiling {
            get { return _recoiling; }
            set {
                // The equality check pairs every increment with exactly one decrement, so the
                // controller's disabling counters cannot drift. Remote copies never touch them.
                if (!_avatar.IsLocalPlayer || _recoiling == value) return;

                if (value) {
                    _controller.MovementDisablingFlags++;
                    _controller.RotationDisablingFlags++;
                    _controller.EvadeDisablingFlags++;
                }
                else {
                    _controller.MovementDisablingFlags--;
                    _controller.RotationDisablingFlags--;
                    _controller.EvadeDisablingFlags--;
                }

                _recoiling = value;
            }
        }

        public int Ammo {
            get { return _currentAmmo; }
            set {    
                if (_currentAmmo == value) return;
                
                // Values are clamped to 0.._maxAmmo, so Ammo += 1 at max charge has no effect.
                _currentAmmo = Mathf.Clamp(value, 0, _maxAmmo);
                
                if (_avatar.IsLocalPlayer) {
                    // Full charge lights the weapon flash and plays the hit vibration curve. Any
                    // lower count turns the flash off.
                    if (_currentAmmo >= _maxAmmo) {
                        WeaponFlash = true;
                        if (_inputFeedback)
                            _inputFeedback.PlayVibrationCurve(attackHitVibration.GetCurve(CurveType.Vibration));
                    } else
                        WeaponFlash = false;

                    _ammoUpdateData.commandId = c_ammoCountUpdate;
                    // The count goes in ids[0]. Remote copies read it back in
                    // ItemEffectEventHandler.
                    _ammoUpdateData.ids[0] = (ushort)_currentAmmo;
                    _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _ammoUpdateData);
                }
  
                if (_hudAllStats == null)
                    _hudAllStats = _avatar.Hud as HeroHud_AllStats;
                if (_hudAllStats)
                    _hudAllStats.CurrentAmmo = _currentAmmo;

                // Only positive counts update the bolt display. Clearing it to zero is left to the
                // SpreadAttack animator event.
                if (_currentAmmo > 0)
                    GeometryAmmo = _currentAmmo;
            }
        }

        public int GeometryAmmo {
            get { return _geoAmmo; }
            set {
                if (_geoAmmo == value) return;
                // For example, with 4 transform names and _geoAmmo = 2, indices 0 and 1 are shown
                // and 2 and 3 are hidden.
                _geoAmmo = Mathf.Clamp(value, 0, ammoChargeTransforms.Length);

                if (HeldProjectiles != null) {
                    for (int i = ammoChargeTransforms.Length - 1; i >= 0; --i) {
                        Transform t = HeldProjectiles.GetTransform(ammoChargeTransforms[i]);
                        if (t != null) {
                            t.gameObject.SetActive(i < _geoAmmo);
                        }
                    }
                }
            }
        }

        public TransformsCollection HeldProjectiles { get; set; }
        
        public override bool GetActiveDamage(out DamageType dmgType) {
            if (_heavyAttack) {
                bool damaging = _localAttackPhase == 3;
                dmgType = damaging ? DamageType.SecondaryAttack : DamageType.PrimaryAttack; 
                return damaging;
            }
            
            return base.GetActiveDamage(out dmgType); 
        }

        public override void OnAnimatorEvent(string name) {
            base.OnAnimatorEvent(name);

            if (_avatar.IsLocalPlayer) {
                if (name.Equals("SpreadAttack")) {
                    // StartCoroutine runs _RecoilRoutine up to its first yield at once, so the
                    // recoil multiplier is read from the ammo count before _LaunchArrows resets it
                    // to zero.
                    StartCoroutine(_RecoilRoutine());
                    _LaunchArrows();
                    _DropArrow();
                } else if (name.Equals("Charge")) {
                    _DropArrow();
                    if (!_avatar.IsLocalPlayer) return;
                    // No bolt is loaded while the gatling behaviour is playing.
                    if (_gatlingBeh.IsPlaying) return;
                    Ammo += 1;

                    // At max charge the combo level is reset to None, which ends the charging
                    // animation.
                    if (_currentAmmo == _maxAmmo) {
                        _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.None));
                    }
                }
            }
            
            // Unlike the block above, these cases run on every client and keep the visible bolts
            // in step with the animation.
            switch (name) {
				case "SpreadAttack":
					GeometryAmmo = 0;
					break;
                
                case "Charge":
                    _DropArrow();
                    break;

                case "GrabArrow":
                    _GrabArrow();
                    break;
                
                case "Reload":
                    // A single reload shows one bolt, but only when none are showing.
                    if (HeldProjectiles != null && GeometryAmmo <= 0) {
                        GeometryAmmo = 1;
                    }
                    break;
                case "FullReload":
                    if (HeldProjectiles != null) {
                        GeometryAmmo = ammoChargeTransforms.Length;
                    }
                    break;
             
                case "Launch":
                case "LaunchSpecial":
                case "LaunchRope":
                    // A launch hides one bolt. GeometryAmmo clamps the count at 0.
                    GeometryAmmo -= 1;
                    break;                
            }
        }
        
        protected void _GrabArrow() {
            _arrowHeld = true;
            _arrowHolder.gameObject.SetActive(true);
        }

        protected void _DropArrow() {
            _arrowHeld = false;
            _arrowHolder.gameObject.SetActive(false);
        }

        public override void Setup(Avatar avatar) {
            base.Setup(avatar);

            _evadeBeh = _avatar.GetBehaviour(typeof(HeroBehaviour_Evade)) as HeroBehaviour_Evade;
            _gatlingBeh = _avatar.GetBehaviour(typeof(HeroBehaviour_Gatling)) as HeroBehaviour_Gatling;
            // Neither evade nor gatling allows attacking while in progress with this weapon.
            _evadeBeh.CanAttackWhileEvading = false;
            _gatlingBeh.CanAttackWhileEvading = false;
            _maxAmmo = ((HeroWeaponParams_Crossbow) Parameters).maxCharge;
            
            // Only the local player empties its ammo on death. That change then reaches remote
            // copies through the ammo broadcast.
            if (avatar.IsLocalPlayer)
                avatar.AvatarState.OnStateChanged += _OnStateCange;
            
            _arrowHolder = ((HeroGeometry)_avatar.Geometry).leftWeaponSlot;
            GameObject src = _avatar.Geometry.CustomProjectile;
            // Replaces the left slot's placeholder child with an instance of the custom
            // projectile, then hides it until GrabArrow.
            Destroy(_arrowHolder.GetChild(0).gameObject);
            GameObject arrow = Instantiate(src, _arrowHolder);
            arrow.SetActive(true);
            arrow.transform.Defaults();
            
            _DropArrow();
            // The weapon starts with every bolt transform visible.
            GeometryAmmo = ammoChargeTransforms.Length;
        }

        protected override void _OnAttackPhaseChanged(int phase) {
            base._OnAttackPhaseChanged(phase);
            if (_avatar.IsLocalPlayer) _controller.ComboPhase = phase; 
            
            // Phase 0 stops both attacks, resets the combo level, and releases the local player's
            // roots.
            if (phase == 0) {
                _DropArrow();
                StopAction((int) WeaponAction.HeavyAttack);
                StopAction((int)WeaponAction.Attack);
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.None));

                if (_avatar.IsLocalPlayer) {
                    MovementRoot = false;
                    RotationRoot = false;
                    EvadeRoot = false;
                }
            }
        }

        protected virtual void _OnStateCange(AvatarState state) {
            if (state.CurrentState != AvatarState.State.Dead) return; 
            Ammo = 0;
        }

        public override bool CanBeInterruptedBy(int actionId) {
            switch ((WeaponAction)actionId) {
                case WeaponAction.Attack:
                    // A light shot is allowed only when idle, with no secondary input held, and
                    // with no bolts loaded. Loaded bolts are fired through the spread shot
                    // instead.
                    return !_attack && !_heavyAttack && _localAttackPhase == 0 &&
                           !_controller.SecondaryAttack &&
                           !(Ammo > 0);
                case WeaponAction.HeavyAttackReset:
                    // The spread shot needs at least one bolt and cannot start during phase 3.
                    return Ammo > 0 && _localAttackPhase != 3;
                case WeaponAction.HeavyAttack:
                    return !IsActionPlaying((int) WeaponAction.HeavyAttack) &&
                           _currentAmmo < _maxAmmo;
                case WeaponAction.AttackReset:
                    return IsActionPlaying((int) WeaponAction.Attack) &&
                           _heroGeo.ComboLevel != 0;
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        public override bool IsActionPlaying(int actionId) {
            switch ((WeaponAction)actionId) {
                case WeaponAction.HeavyAttack:
                    return base.IsActionPlaying(actionId);
                default:
                    return base.IsActionPlaying(actionId);
            }
        }

        public override void PlayAction(int actionId) {
            WeaponAction actionType = (WeaponAction)actionId;
            // HeavyAttackReset fires the spread shot and never reaches base.PlayAction.
            if (actionType == WeaponAction.HeavyAttackReset) {
                SpreadAttack();
                return;
            }
            base.PlayAction(actionId);
        }

        public override void StopAction(int actionId) {
            if (!IsActionPlaying(actionId)) return;

            WeaponAction actionType = (WeaponAction) actionId;
            // Both attack kinds are torn down here without calling base. The method clears the
            // roots and flags, stops the attack and reset coroutines, and sets the PrimaryAttack
            // animation parameter to false.
            if (actionType == WeaponAction.Attack || actionType == WeaponAction.HeavyAttack) {
                MovementRoot = false;
                RotationRoot = false;
                EvadeRoot = false;
                _attack = false;
                _heavyAttack = false;

                if (_attackRoutine != null) StopCoroutine(_attackRoutine);
                if (_resetRoutine != null) StopCoroutine(_resetRoutine);
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.PrimaryAttack, BoolEventData.c_False);
                return;
            }
            base.StopAction(actionId);
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data) {
            base.ItemEffectEventHandler(effectEvent, data);

            // Only remote copies apply the broadcast count. The local player already owns its
            // value.
            if (effectEvent == c_ammoCountUpdate && !_avatar.IsLocalPlayer) {
                IntEventData intData = data as IntEventData;
                Ammo = intData.value;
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
            yield return new WaitForSecondsRealtime(comboResetDelay);

            // Wait for finished
            if (_controller.PrimaryAttack) {
                yield break;
            }
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.SingleAttackEnded));

        }

        private IEnumerator _RecoilRoutine() {
            float t = 0.0f;
            // The recoil runs for the time of the curve's last key, stepped by the fixed timestep.
            float maxTime = recoilCurve.keys[recoilCurve.keys.Length - 1].time;
            float recoilMultiplier = recoilCurveAmmo.Evaluate(_currentAmmo);
            float speed = 0.0f;
            Recoiling = true;
            while (t < maxTime && Recoiling) {
                t += Time.fixedDeltaTime;

                if (_avatar.IsLocalPlayer) {
                    // The speed is negative, so the hero moves backwards. For example, a curve
                    // value of 12 with a multiplier of 1.5 gives -18. A value of 3 gives 4.5,
                    // which is below the default minimum of 5, so recoil ends after that step's
                    // move.
                    speed = -recoilCurve.Evaluate(t) * recoilMultiplier;
                    // Check recoil exit;
                    if (minimumVelocity > Mathf.Abs(speed))
                        Recoiling = false;
                    
                    _controller.MoveVelocity(this.transform.forward * speed);
                }
                
                yield return new WaitForFixedUpdate();
            }

            // Also clears the flag when the curve runs out, which releases the controller locks.
            Recoiling = false;
        }

        protected void SpreadAttack() {
            // The spread animation starts only if at least one bolt is loaded.
            if (_currentAmmo > 0) {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.LaunchCharged));
            }
        }

        protected void _LaunchArrows() {
            // The bolt count is captured before Ammo is zeroed. The effect uses it to decide how
            // many bolts to spawn.
            _spreadShotEventData.ids[0] = (ushort)Ammo;
            _spreadShotEventData.commandId = HeroWeaponEffect_Crossbow.c_spreadShot;
            int i = 0;
            Ammo = 0;
            // Forward
            _spreadShotEventData.data[i++] = _avatar.transform.forward.x;
            _spreadShotEventData.data[i++] = _avatar.transform.forward.y;
            _spreadShotEventData.data[i++] = _avatar.transform.forward.z;
            
            // Position
            _spreadShotEventData.data[i++] = WeaponGeometry.position.x;
            _spreadShotEventData.data[i++] = WeaponGeometry.position.y;
            _spreadShotEventData.data[i++] = WeaponGeometry.position.z;

            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _spreadShotEventData);
        }
        
        protected override void SendLaunch(bool dual, bool alternate = false, int projectileCount = 1, float range = -1) {
            base.SendLaunch(dual, alternate, projectileCount, range);
        }
    }
}
