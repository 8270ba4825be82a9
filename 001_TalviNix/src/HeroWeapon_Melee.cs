/*
 * Drives the local side of a melee hero weapon. It decides which attack actions may start, turns
 * animator events into slash, heavy-attack and rage commands sent to the weapon effect through the
 * avatar's item events, and plays trails, hit effects and shield-break effects in response. The
 * attack and heavy attack routines wait for the attack phase to leave 0 and return to it, then
 * stop the action; _OnAttackPhaseChanged clears the movement, rotation, evade and flash roots on
 * each phase change. Rage level 2 raises controller disabling flags in _RageAttackRoutine that
 * StopAction lowers again, so the two must stay paired. Hit events coming back from the effect
 * carry damage and damage type, which become freeze frames and local damage numbers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Assets;

namespace TalviNix
{
    public class HeroWeapon_Melee : HeroWeapon
    {
        [Header("Melee Attack")]
        public float attackSlashTime = 0.1f;
        public float attackSlashHeavy = 0.5f;

        public GameObject attackTrailPrefab;

        [Header("Melee Special Attack")]
        public float specialAttackJumpTime;
        public Transform specialAttackFxStartPos;
        public GameObject specialAttackTrailPrefab;
        public GameFxAssetReference mightyBlowActivation;
        /// <summary>
        /// Thrust over time for the forward dash, sampled with the seconds elapsed since the dash
        /// began.
        /// </summary>
        public AnimationCurve heavyAttackForwardThrust;

        [Header("Shield")]
        public DataAssetReference shieldParams = null;
        public GameObject shieldBreakFxPrefab;

        private ParticleSystem _shieldBreakFx;
        private AudioSource _shieldBreakSound;
        /// <summary>
        /// Trails are separate scene objects that follow the weapon geometry; the alternate trail
        /// exists only when there is a second weapon geometry.
        /// </summary>
        private WeaponTrail _attackTrail, _attackTrailAlt;
        private WeaponTrail _specialAttackTrail;
        /// <summary>
        /// Reused event object; its command id is set again before each send.
        /// </summary>
        protected AvatarItem.EffectParamsEventData _rangedSpecialEventData = new AvatarItem.EffectParamsEventData();
        /// <summary>
        /// Handle of the running ranged routine, kept so a new RangedAttack event can stop it.
        /// </summary>
        private Coroutine _specialRangedRoutine;

        protected AvatarItem.EffectParamsEventData _slashEventData = new AvatarItem.EffectParamsEventData(1, 1);
        /// <summary>
        /// Handles of the running normal and alternate slash routines, kept so a new slash can stop
        /// the old one.
        /// </summary>
        protected Coroutine _slashRoutine;
        protected Coroutine _slashRoutineAlt;

        private ModifierShieldParameters _shieldParams;

        public override void Setup(Avatar avatar)
        {
            // Parameters are looked up by name before the base Setup runs.
            _parameters = MatchMode.Parameters.GetHeroWeapon(parameters.name);

            base.Setup(avatar);

            // The null checks keep a repeated Setup from creating a second set of trails.
            if (attackTrailPrefab != null && _attackTrail == null)
            {
                GameObject trailObj = Instantiate(attackTrailPrefab);
                _attackTrail = trailObj.GetComponent<WeaponTrail>();

                _attackTrail.target = WeaponGeometry;

                if (OtherWeaponGeometry != null)
                {
                    trailObj = Instantiate(attackTrailPrefab);
                    _attackTrailAlt = trailObj.GetComponent<WeaponTrail>();

                    _attackTrailAlt.target = OtherWeaponGeometry;
                }
            }

            if (specialAttackTrailPrefab != null && _specialAttackTrail == null)
            {
                GameObject trailObj = Instantiate(specialAttackTrailPrefab);
                _specialAttackTrail = trailObj.GetComponent<WeaponTrail>();

                _specialAttackTrail.target = WeaponGeometry;
            }

            int dummy;
			// The shield modifier supplies the duration that the level 1 rage attack waits.
			_shieldParams = (ModifierShieldParameters)MatchMode.Parameters.GetModifier(shieldParams.name, out dummy);

            // Default command ids; SlashRoutine and _SpecialRangedRoutine set them again before
            // sending.
            _rangedSpecialEventData.commandId = (ushort)HeroWeaponEffect_Melee.Event.RageAttackRanged;
            _slashEventData.commandId = (ushort)HeroWeaponEffect_Melee.Event.StartAttack;

            // Created under this weapon and kept inactive until a BreakShield event enables and
            // plays it.
            _shieldBreakFx = Instantiate(shieldBreakFxPrefab, transform).GetComponent<ParticleSystem>();
            _shieldBreakFx.gameObject.SetActive(false);

            _shieldBreakSound = _shieldBreakFx.GetComponent<AudioSource> ();
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            // A normal attack may start only when neither attack is playing, and a heavy attack
            // only when no heavy attack is playing. The reset actions are allowed only while their
            // own attack is playing and the combo level is not 0.
            if((WeaponAction)actionId == HeroWeapon.WeaponAction.Attack)
                return (!IsActionPlaying((int)HeroWeapon.WeaponAction.Attack) && !IsActionPlaying((int)HeroWeapon.WeaponAction.HeavyAttack));
            else if ((WeaponAction)actionId == HeroWeapon.WeaponAction.HeavyAttack)
                return !IsActionPlaying((int)HeroWeapon.WeaponAction.HeavyAttack);
            else if ((WeaponAction)actionId == HeroWeapon.WeaponAction.HeavyAttackReset)
                return IsActionPlaying((int)HeroWeapon.WeaponAction.HeavyAttack) && _heroGeo.ComboLevel != 0;
            else if ((WeaponAction)actionId == HeroWeapon.WeaponAction.AttackReset)
                return IsActionPlaying((int)HeroWeapon.WeaponAction.Attack) && _heroGeo.ComboLevel != 0;

            return base.CanBeInterruptedBy(actionId);
        }

        public override bool IsActionPlaying(int actionId)
        {
            // Attack phase 1 counts as a normal attack, phases above 2 as a heavy attack and phase
            // 2 as neither; the _attack and _heavyAttack flags also count.
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttack)
                return _localAttackPhase > 2 || _heavyAttack;
            else if (actionId == (int)HeroWeapon.WeaponAction.Attack)
                return _localAttackPhase == 1 || _attack;

            return base.IsActionPlaying(actionId);
        }

        public override void Terminate()
        {
            base.Terminate();

            // The trails were instantiated without a parent, so they are destroyed explicitly.
            if(_attackTrail)
            {
                Destroy(_attackTrail.gameObject);
            }

            if (_specialAttackTrail)
            {
                Destroy(_specialAttackTrail.gameObject);
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData eventData)
        {
            base.ItemEffectEventHandler(effectEvent, eventData);

            switch (effectEvent)
            {
                case AvatarWeaponEffect.c_ItemEffectEvent_Hit:
                    if(eventData != null)
                    {
                        // x is the signed damage and y the damage type; a negative x, as the hook
                        // effect sends, asks for freeze frames.
                        Vector2EventData dataVector2 = (Vector2EventData)eventData;
                        PlayHitFx(false, dataVector2.value.x < 0 ,(int)dataVector2.value.x,(int)dataVector2.value.y);
                    }
                    break;
                case AvatarWeaponEffect.c_ItemEffectEvent_HitAlt:
                    if(eventData != null)
                    {
                        Vector2EventData dataVector2 = (Vector2EventData)eventData;
                        PlayHitFx(true, dataVector2.value.x < 0 ,(int)dataVector2.value.x,(int)dataVector2.value.y);
                    }
                    break;
                //Shield destroyed
                case (int)HeroWeaponEffect_Melee.Event.BreakShield:
                    _shieldBreakFx.gameObject.SetActive(true);
				    _shieldBreakFx.Play (true);
				    _shieldBreakSound.Play ();
                    break;
            }
        }

        protected void PlayHitFx(bool alternateAttack, bool freezeFrames = false, int damageNumber = 0,int damageType = 0)
        {
            Vector3 fxPos;

            // A left-hand slot and an alternate attack each flip the sign. A left-hand weapon's
            // alternate hit gives (-1)(-1) = 1 and uses the right hit point; a right-hand normal
            // hit also gives 1.
            int weaponIndex = (location == WeaponSlot.LeftHandSlot ? -1 : 1) * (alternateAttack ? -1 : 1);

            if (weaponIndex == 1)
            {
                fxPos = _heroGeo.rightWepHitFxPos.position;
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.FreezeFrames);
            }
            else
            {
                fxPos = _heroGeo.leftWepHitFxPos.position;
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.FreezeFrames);
            }

            //Only for the player & the hitted client
            if (_avatar.IsLocalPlayer && !_avatar.AvatarState.player.character.RoomPlayer.IsBot() && damageNumber != 0)
            {
                int fxReqId;
                GameFxManager.PlayFxData playFxData = new 
                    GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[2], null, 
                    new GameFxManager.DamageFxData(), -1);

                // data[0] is the hit point and data[1] the avatar's forward direction.
                playFxData.data[1] = _avatar.transform.forward;
                playFxData.data[0] = fxPos;
                playFxData.dmgData.dmgType = damageType;
                playFxData.dmgData.damage = Mathf.Abs(damageNumber);

                GameManagers.Fx.Play(FxTarget.Local, GameManagers.Fx.damageNumbers, playFxData, out fxReqId);
            }
        }

        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);

            // Events that start coroutines are handled only on the local player; the heavy-start
            // and trail events below run on every client.
            if (_avatar.IsLocalPlayer)
            {
                switch (name)
                {
                    case "ForwardDash":
                        // The dash starts only while the weapon is playing, and it runs for as
                        // long as the attack phase allows.
                        if (IsPlaying())
                        {
                            StartCoroutine(_ForwardHeavyAttackRoutine());
                            
                        }
                        break;

                    case "RangedAttack":

                        // This returns from the whole method, so nothing after the switch runs for
                        // this event outside a rage attack.
                        if (!_rageAttack)
                            return;

                        // Stopping the previous ranged routine leaves only one running.
                        if (_specialRangedRoutine != null)
                            StopCoroutine(_specialRangedRoutine);

                        _specialRangedRoutine = StartCoroutine(_SpecialRangedRoutine());

                        if (_inputFeedback && rageAttackVibration != null)
                        {
                            _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve());
                        }
                        break;

                    case "HeavyAttackHit":
                        if (!_heavyAttack)
                            break;

                        // A stopped SlashRoutine never sends its end command, so only the new
                        // slash's start and end pair takes effect.
                        if (_slashRoutine != null)
                            StopCoroutine(_slashRoutine);

                        _slashRoutine = StartCoroutine(SlashRoutine(attackSlashHeavy, false, true));

                        break;

                    case "MeleeAttack":
                        if (!_attack)
                            return;

                        // Both the normal and the alternate slash are stopped before a new normal
                        // slash starts.
                        if (_slashRoutineAlt != null)
                            StopCoroutine(_slashRoutineAlt);

                        if (_slashRoutine != null)
                            StopCoroutine(_slashRoutine);

                        _slashRoutine = StartCoroutine(SlashRoutine(attackSlashTime));

                        if (_rageAttack)
                        {
                            if (_inputFeedback && rageAttackVibration != null)
                            {
                                _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve());
                            }
                        }
                        break;
                    case "MeleeAttackAlt":
                        if (_attack)
                        {
                            if (_slashRoutineAlt != null)
                                StopCoroutine(_slashRoutineAlt);

                            _slashRoutineAlt = StartCoroutine(SlashRoutine(attackSlashTime, true));
                        }

                        // During a rage attack both slash routines are stopped, including one
                        // started just above, and only the vibration plays.
                        if (_rageAttack)
                        {
                            if (_slashRoutineAlt != null)
                                StopCoroutine(_slashRoutineAlt);

                            if (_slashRoutine != null)
                                StopCoroutine(_slashRoutine);

                            if (_inputFeedback && rageAttackVibration != null)
                            {
                                _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve());
                            }
                        }
                        break;
                }
            }

            // A heavy attack start roots movement and lights the weapon until the next phase
            // change clears both.
            if (name == "HeavyAttackStart" && _heavyAttack)
            {
                if(_inputFeedback && attackHitVibration != null)
                {
                    _inputFeedback.PlayVibrationCurve(attackHitVibration.GetCurve());
                }

                MovementRoot = true;
                WeaponFlash = true;
            }
            else if(name == "Slash")
            {
                // The normal trail plays for both normal and heavy attacks; the special trail
                // plays only during a rage attack.
                if (_attack || _heavyAttack)
                {
                    if (_attackTrail)
                    {
                        _attackTrail.Play();
                    }
                }

                if (_rageAttack && _specialAttackTrail)
                {
                    _specialAttackTrail.Play();
                }
            }
            else if(name == "SlashAlt")
            {
                if (_attack || _heavyAttack)
                {
                    if (_attackTrailAlt)
                    {
                        _attackTrailAlt.Play();
                    }
                }

                if (_rageAttack && _specialAttackTrail)
                {
                    _specialAttackTrail.Play();
                }
            }

        }

        /// <summary>
        /// Runs on every phase change; the roots cleared here include those set by HeavyAttackStart
        /// and by the dash routines.
        /// </summary>
        protected override void _OnAttackPhaseChanged(int phase)
        {
            base._OnAttackPhaseChanged(phase);

            if (_avatar.IsLocalPlayer)
            {
                _controller.ComboPhase = phase;

                MovementRoot = false;
                WeaponFlash = false;
                RotationRoot = false;
                EvadeRoot = false;
            }
        }

        public override void StopAction(int actionId)
        {
            // Returns early for an action that is not playing, which also keeps the flag
            // decrements below from running twice for one stop.
            if (!IsActionPlaying(actionId))
                return;

            WeaponAction weaponAction = (WeaponAction)actionId;
            // Undoes the four disabling flags raised by the level 2 rage routine: movement, evade
            // and avatar events at its start, and rotation after the jump.
            if ((weaponAction == WeaponAction.RageAttack_1 || weaponAction == WeaponAction.RageAttack_2)
                && _avatar.IsLocalPlayer && _rageAttackLevel == HeroRageLevel.Level2)
            {
                _controller.MovementDisablingFlags--;
                _controller.RotationDisablingFlags--;
                _controller.EvadeDisablingFlags--;
                _controller.AvatarEventsDisablingFlags--;
                RotationRoot = false;
            }

            base.StopAction(actionId);
        }

        protected override IEnumerator _AttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroWeaponEffect.ActionId.Attack));
            // Waiting for the phase to leave 0 and then return to 0 covers one full combo step
            // before the attack is stopped.
            yield return new WaitUntil(() => _localAttackPhase != 0);
            yield return new WaitUntil(() => _localAttackPhase == 0);

            StopAction((int)WeaponAction.Attack);
        }

        protected override IEnumerator _HeavyAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroWeaponEffect.ActionId.HeavyAttack));
            yield return new WaitUntil(() => _localAttackPhase != 0);
            yield return new WaitUntil(() => _localAttackPhase == 0);

            StopAction((int)WeaponAction.HeavyAttack);
        }

        protected virtual IEnumerator _ForwardHeavyAttackRoutine()
        {
            float thrust = 0;
            float t = 0;

            // The direction is captured once, so the dash keeps its initial heading even if input
            // changes.
            var attackDirection = _controller.Direction;

            EvadeRoot = true;
            // Runs only while the attack phase is 3.
            while (_localAttackPhase == 3)
            {
                thrust = heavyAttackForwardThrust.Evaluate(t);

                // Velocity and rotation are driven only while the attack keeps movement disabled.
                if (_controller.MovementDisablingFlags > 0)
                {
                    _controller.MoveVelocity(attackDirection * thrust);
                    _controller.MyRigidbody.MoveRotation(Quaternion.LookRotation(attackDirection, Vector3.up));
                }

                yield return new WaitForFixedUpdate();

                // t advances by the fixed step after each physics update, so the curve is sampled
                // at 0, fixedDeltaTime, 2×fixedDeltaTime and so on.
                t += Time.fixedDeltaTime;
            }
        }

        public override void PlayAction(int actionId)
        {
            base.PlayAction(actionId);
        }

        protected override IEnumerator _RageAttackRoutine(HeroRageLevel rageLevel)
        {
            switch (rageLevel)
            {
                //Shield
                case HeroRageLevel.Level1:
                    // Only the local player sends the shield command; every client waits the
                    // shield duration before stopping the action.
                    if(_avatar.IsLocalPlayer)
                    {
                        _commandIdEventData.commandId = (ushort)HeroWeaponEffect_Melee.Event.RageShield;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
                    }

                    yield return new WaitForSeconds(_shieldParams.duration);

                    StopAction((int)WeaponAction.RageAttack_1);
                    break;

                //Mighty Blow
                case HeroRageLevel.Level2:

                    int dummy;
                    // The activation effect plays locally on every client, attached to the root
                    // bone.
                    GameManagers.Fx.Play(FxTarget.Local, mightyBlowActivation, GameFxManager.PlayFxData.c_Null, out dummy, _avatar.Geometry.rootBone);

                    if (_avatar.IsLocalPlayer)
                    {
                        _controller.MovementDisablingFlags++;
                        _controller.EvadeDisablingFlags++;
                        _controller.AvatarEventsDisablingFlags++;

                        // The jump target lies this distance ahead along the current forward
                        // direction.
                        float distance = ((HeroWeaponParams_Melee)_parameters).specialAttackJumpDistance;

                        if (specialAttackJumpTime > 0f)
                        {
                            Vector3 initialPos = _controller.transform.position;
                            Vector3 targetPos = _controller.transform.position + _controller.transform.forward * distance;

                            float time = 0;
                            float lerpTime = 0;
                            float lerp = 0f;

                            // Moves in fixed steps from the start point to the target; with
                            // specialAttackJumpTime 0.2 and fixedDeltaTime 0.02 there are 10 steps
                            // and lerp reaches 1 on the last one, while Vector3.Lerp clamps any
                            // value above 1.
                            while (time < specialAttackJumpTime)
                            {
                                lerpTime += Time.fixedDeltaTime;
                                lerp = lerpTime / specialAttackJumpTime;
                                _controller.MoveToPosition(Vector3.Lerp(initialPos, targetPos, lerp));

                                time += Time.fixedDeltaTime;
                                yield return new WaitForFixedUpdate();
                            }
                        }
                        else
                        {
                            yield return new WaitForSeconds(specialAttackJumpTime);
                        }

                        _controller.RotationDisablingFlags++; //Triggered end of root motion

                        // The remainder of specialAttackTotalTime is waited out before the end
                        // command is sent.
                        yield return new WaitForSeconds(specialAttackTotalTime - specialAttackJumpTime);

                        _commandIdEventData.commandId = (ushort)HeroWeaponEffect_Melee.Event.SpecialAttackEnd;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
                    }
                    else
                    {
                        // Remote clients only wait out the total time; the controller flags are
                        // raised and lowered only on the local player.
                        yield return new WaitForSeconds(specialAttackTotalTime);
                    }

                    StopAction((int)WeaponAction.RageAttack_2);
                    break;

                //Mighty Roar
				case HeroRageLevel.Level3:
					// Level 3 waits a single frame and then stops.
					yield return null;

					StopAction((int)WeaponAction.RageAttack_3);
					break;
            }
        }

        private IEnumerator _SpecialRangedRoutine()
        {
            // Without a start transform the routine sends nothing.
            if(!specialAttackFxStartPos)
                yield break;

            if (_avatar.IsLocalPlayer)
            {
                _rangedSpecialEventData.commandId = (ushort)HeroWeaponEffect_Melee.Event.RageAttackRanged;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _rangedSpecialEventData);
            }
        }

        protected IEnumerator SlashRoutine(float slashTime, bool atlternateWeapon = false, bool heavyAttack = false)
        {
            // Sends the start command with the damage mode in ids[0], waits slashTime, then sends
            // the matching end command; stopping the coroutine before the wait ends skips the end
            // command.
            _slashEventData.commandId = atlternateWeapon ? (ushort)HeroWeaponEffect_Melee.Event.StartAttackAlt : (ushort)HeroWeaponEffect_Melee.Event.StartAttack;
            _slashEventData.ids[0] = heavyAttack ? (ushort)HeroWeaponEffect.DamageMode.HeavyAttack : (ushort)HeroWeaponEffect.DamageMode.MediumAttack;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _slashEventData);
            
            yield return new WaitForSeconds(slashTime);

            _commandIdEventData.commandId = atlternateWeapon ? (ushort)HeroWeaponEffect_Melee.Event.EndAttackAlt : (ushort)HeroWeaponEffect_Melee.Event.EndAttack;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }
    }
}
