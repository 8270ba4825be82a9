/*
 * Drives an axe with a looping two-step light combo and a heavy attack built around a thrown hook.
 * The light combo moves forward through ComboLevel animation events and _OnAttackPhaseChanged. The
 * heavy attack runs _HeavyAttackRoutine, which waits on flags set by animator events and item
 * effect events. HookThrow sends the aim direction, the throw response starts _HookMotionRoutine
 * on the motion object, and a hit freezes the hook on a target, after which the hero is pulled in
 * and a strike window opens. LateUpdate reads the same shared flags every frame to blend the hook
 * geometry and draw the chain.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class HeroWeapon_Axe : HeroWeapon_Melee
    {
        /// <summary>
        /// Phase numbers as they arrive in _OnAttackPhaseChanged and as they are sent as ComboLevel
        /// values: 0 is idle, 1 and 2 are the light combo, and 3 to 7 are the heavy hook attack in
        /// order. IsActionPlaying compares ranges of these numbers, so it depends on this ordering.
        /// </summary>
        private const int PhaseReturn = 0;
        private const int PhaseCombo_0 = 1;
        private const int PhaseCombo_1 = 2;
        private const int PhaseHeavy_0 = 3;
        private const int PhaseHeavy_1 = 4;
        private const int PhaseHeavy_2 = 5;
        private const int PhaseHeavy_3 = 6;
        private const int PhaseHeavy_3_End = 7;

        [Header("Combo")]
        public int comboAttacksCount = 3;

        /// <summary>
        /// Both names are looked up in the hero geometry's TransformsCollection by
        /// _GetThrowTransform and _GetLeftHoldTransform.
        /// </summary>
        public string geoHookName = "throw_weapon";
        public string leftHandHold = "left_chain_hold";

        /// <summary>
        /// These are rates per second for _hookWeaponLerpValue. At 15 the blend covers its full 0
        /// to 1 range in about 0.067 seconds.
        /// </summary>
        public float hookLerpSpeedUp = 15.0f;
        public float hookLerpSpeedDown = 15.0f;

        /// <summary>
        /// Created once and reused for every throw. HookThrow writes the aim direction's x and z
        /// into slots 0 and 1 before sending.
        /// </summary>
        AvatarItem.EffectParamsEventData _hookThrowEventData = new AvatarItem.EffectParamsEventData(0, 2);
        /// <summary>
        /// Reused cancel command, sent from StopAction when the hook is still in flight.
        /// </summary>
        AvatarItem.EffectCommandEventData _hookCancelEventData = new AvatarItem.EffectCommandEventData();

        /// <summary>
        /// Stays -1 until Setup captures the controller's assist angle for the local player.
        /// StopAction writes it back after the heavy attack has changed it.
        /// </summary>
        private float _initialAimAssist = -1.0f;

        private HeroWeaponParams_Axe _paramAxe;
        /// <summary>
        /// The next light-combo step to request. A value of 0 is never sent: both _AttackRoutine
        /// and the combo case turn it into 1.
        /// </summary>
        private int _nextAttkPhase = 0;

        /// <summary>
        /// Blend weight of the hook pose: 1 sits fully on the hook object and 0 is at rest. It
        /// starts at 1 and falls to 0 in the first frames while nothing is hooked.
        /// </summary>
        private float _hookWeaponLerpValue = 1.0f;

        [Space, Header("Hook")]
        public GameObject hookObject;

        public OrbitingMotion motionObject;
        public LineRenderer chainRenderer;

        /// <summary>
        /// _weaponHooked is set when the throw response arrives and is cleared on Return, in phases
        /// 6 and 7, and in StopAction. _motionRunning is true while _HookMotionRoutine drives the
        /// orbit. _hookHit marks that a hit froze the hook.
        /// </summary>
        private bool _weaponHooked;
        private bool _motionRunning;
        private bool _hookHit;

        private Transform _geoHookTransform;
        private Transform _leftHandHold;

        private Vector3 _hookThrowDirection;
        private Vector3 _hookHitOffset;
        private AttackTarget _hookHitTarget;

        /// <summary>
        /// Kept so a new throw or a hit can stop the running motion routine.
        /// </summary>
        private Coroutine _hookMotionRoutine;
        private HeroAttackStateBehavior _oldBeh;

        /// <summary>
        /// True between the HeavyAttackStart and HeavyAttackStop animator events. The strike loop
        /// in _HeavyAttackRoutine accepts input only while it is true.
        /// </summary>
        private bool _hookStrikeReady;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);

            _paramAxe = Parameters as HeroWeaponParams_Axe;

            if (avatar.IsLocalPlayer)
            {
                _initialAimAssist = _controller.maxAssistAngle;
            }

            // LateUpdate writes the chain points from world positions, so the renderer must not
            // apply its own transform on top of them.
            chainRenderer.useWorldSpace = true;
            hookObject.SetActive(false);

            // Set on every client's copy, because it comes before any local-player check.
            avatar.GetBehaviour<HeroBehaviour_Evade>().CanAttackWhileEvading = true;
        }

        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);

            // The hook events below matter only during a heavy attack, and only the local player
            // sends commands. Remote copies therefore stop here after the base handling.
            if (!_heavyAttack || !_avatar.IsLocalPlayer)
            {
                return;
            }

            if (name.Equals("HookThrow"))
            {
                // The aim uses _CheckForHookTarget as its filter, and only the horizontal x and z
                // are sent. The orbit starts only when c_hookThrowResponse later reaches
                // ItemEffectEventHandler.
                _controller.GetCurrentTarget(out Vector3 dir, _CheckForHookTarget);

                _hookThrowEventData.commandId = HeroWeaponEffect_Axe.c_hookThrow;
                _hookThrowEventData.data[0] = dir.x;
                _hookThrowEventData.data[1] = dir.z;

                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _hookThrowEventData);
                return;
            }

            if (name.Equals("HeavyAttackStart"))
            {
                // Opens the strike window that _HeavyAttackRoutine polls, and frees movement.
                _hookStrikeReady = true;
                MovementRoot = false;
                return;
            }

            if (name.Equals("HeavyAttackStop"))
            {
                // Closes the window, after which the strike loop drops EvadeRoot. It also clears
                // the high damage priority set for the strike stage.
                _hookStrikeReady = false;
                _avatar.AvatarState.ResetDamageReceiverPriority();
            }
        }

        /// <summary>
        /// Accepts a viable target on another team. It also accepts any target whose affiliation
        /// matches the listed one, even on the player's team or when not viable.
        /// </summary>
        private bool _CheckForHookTarget(AttackTarget at)
        {
            // Not belonging to our team and viable?
            if (at.GetTeamId() != _avatar.AvatarState.player.character.RoomPlayer.TeamId && at.IsViable()) return true;

            // Targetting a monster that is targettable by hook?
            if (TargetManager.CheckAffliationMatch(TargetAffiliation.KrampusShredder, at.GetTargetAffiliation())) return true;

            return false;
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            // The coroutines in this class poll _localAttackPhase in their WaitUntil conditions,
            // so this assignment is what moves them forward.
            if (_avatar.IsLocalPlayer)
            {
                _controller.ComboPhase = phase;
            }

            _localAttackPhase = phase;

            switch (phase)
            {
                case (PhaseReturn):
                    {
                        // Return releases every root and flag. Clearing _weaponHooked lets
                        // LateUpdate fade the hook pose back out.
                        MovementRoot = false;
                        WeaponFlash = false;
                        RotationRoot = false;
                        EvadeRoot = false;

                        _weaponHooked = false;

                        if (_avatar.IsLocalPlayer)
                        {
                            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(PhaseReturn));
                        }

                        break;
                    }

                case (PhaseCombo_0):
                case (PhaseCombo_1):
                    {
                        // Only while the attack flag is still set does the local player queue the
                        // next step and free the roots.
                        if (_attack && _avatar.IsLocalPlayer)
                        {
                            // This wraps the phase to the next combo step and skips 0, which is
                            // Return. The count is capped at PhaseCombo_1, so phase 2 gives
                            // 3 % 3 = 0, which becomes 1.
                            _nextAttkPhase = (phase + 1) % (Mathf.Min(comboAttacksCount, PhaseCombo_1) + 1);
                            // With comboAttacksCount 1 the modulus is 2, so phase 1 gives 2 % 2 =
                            // 0, which becomes 1, and the first step repeats.
                            _nextAttkPhase = (_nextAttkPhase == 0) ? 1 : _nextAttkPhase;

                            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(_nextAttkPhase));

                            MovementRoot = false;
                            WeaponFlash = false;
                            RotationRoot = false;
                            EvadeRoot = false;
                        }

                        break;
                    }

                // Phases 3 to 5 change nothing here. _HeavyAttackRoutine and _HookMotionRoutine
                // act on them by polling.
                case (PhaseHeavy_0):
                case (PhaseHeavy_1):
                case (PhaseHeavy_2):
                    {
                        break;
                    }
                case (PhaseHeavy_3):
                case (PhaseHeavy_3_End):
                    {
                        // From the pull's end stage onward the hook is released, so LateUpdate
                        // blends it back before and during the strike.
                        _weaponHooked = false;
                        break;
                    }
            }
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            // A heavy-attack reset never interrupts the axe, whatever the base class allows.
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttackReset)
            {
                return false;
            }

            return base.CanBeInterruptedBy(actionId);
        }

        public override bool IsActionPlaying(int actionId)
        {
            switch ((HeroWeapon.WeaponAction)actionId)
            {
                case (HeroWeapon.WeaponAction.Attack):
                    {
                        // Attack counts as playing only in phases 1 and 2 with the attack flag
                        // set. Heavy counts in any phase from 3 up, or in any phase while the
                        // heavy flag is set.
                        return _localAttackPhase > PhaseReturn
                            && _localAttackPhase < PhaseHeavy_0
                            && _attack;
                    }
                case (HeroWeapon.WeaponAction.HeavyAttack):
                    {
                        return _localAttackPhase > PhaseCombo_1 || _heavyAttack;
                    }
            }

            return base.IsActionPlaying(actionId);
        }

        public override void StopAction(int actionId)
        {
            // This cleanup runs only while IsActionPlaying still reports the heavy attack.
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttack && IsActionPlaying(actionId))
            {
                _weaponHooked = false;

                if (_avatar.IsLocalPlayer)
                {
                    _controller.maxAssistAngle = _initialAimAssist;

                    MovementRoot = false;
                    RotationRoot = false;
                    EvadeRoot = false;

                    _avatar.AvatarState.ResetDamageReceiverPriority();
                    
                    // A hook still in flight is cancelled through an item command. Otherwise the
                    // orbit has already ended or been frozen by a hit, and the motion object is
                    // parented back under the weapon; _HookMotionRoutine removed that parent at
                    // launch.
                    if (_motionRunning)
                    {
                        _hookCancelEventData.commandId = HeroWeaponEffect_Axe.c_hookCancel;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _hookCancelEventData);
                    }
                    else
                    {
                        motionObject.transform.SetParent(transform);
                    }
                }
            }

            // Sends the idle combo level while the action still reads as playing, before the base
            // class stops it.
            if(IsActionPlaying(actionId))
            {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                    IntEventData.Create(PhaseReturn));
            }

            base.StopAction(actionId);
        }

        public override void PlayAction(int actionId)
        {
            // Light and heavy attacks cancel each other. Starting one first stops the other if it
            // is playing, which runs that action's cleanup in StopAction.
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttack && IsActionPlaying((int)HeroWeapon.WeaponAction.Attack))
            {
                StopAction((int)HeroWeapon.WeaponAction.Attack);
            }
            else if (actionId == (int)HeroWeapon.WeaponAction.Attack && IsActionPlaying((int)HeroWeapon.WeaponAction.HeavyAttack))
            {
                StopAction((int)HeroWeapon.WeaponAction.HeavyAttack);
            }

            base.PlayAction(actionId);
        }

        private void LateUpdate()
        {
            // The blend steps toward 1 while hooked and toward 0 otherwise, at the matching speed
            // scaled by frame time. At speed 15 and 0.02 s per frame, each step is 0.3.
            _hookWeaponLerpValue = Mathf.MoveTowards(_hookWeaponLerpValue,
                _weaponHooked ? 1 : 0, (_weaponHooked ? hookLerpSpeedUp : hookLerpSpeedDown) * Time.deltaTime);

            if (_hookWeaponLerpValue > 0)
            {
                // After a hit the orbit no longer moves the hook. If there is a target, the hook
                // is kept at the target's ballistic point plus the stored horizontal offset, at
                // that point's height. In every case it is turned to face the weapon.
                if (_hookHit && !_motionRunning)
                {
                    if (_hookHitTarget)
                    {
                        motionObject.transform.position = _hookHitTarget.GetBallisticPoint() + _hookHitOffset.WithY(0);
                    }

                    motionObject.transform.rotation = Quaternion.LookRotation(
                        WeaponGeometry.position - motionObject.transform.position, Vector3.up);
                }

                hookObject.gameObject.SetActive(true);
                // Blends the geometry's throw transform between its parent and the hook object by
                // the blend weight. At 1 it sits on the hook and at 0 on its parent.
                _GetThrowTransform().SetPositionAndRotation(
                    Vector3.Lerp(_GetThrowTransform().parent.position, hookObject.transform.position, _hookWeaponLerpValue),
                    Quaternion.Slerp(_GetThrowTransform().parent.rotation, hookObject.transform.rotation, _hookWeaponLerpValue));

                // In phase 4 the chain runs from the throw transform through the left-hand hold to
                // the weapon. In every other phase it is a straight line.
                if (_localAttackPhase == PhaseHeavy_1)
                {
                    chainRenderer.positionCount = 3;
                    chainRenderer.SetPosition(2, WeaponGeometry.position);
                    chainRenderer.SetPosition(1, _GetLeftHoldTransform().position);
                    chainRenderer.SetPosition(0, _GetThrowTransform().position);
                }
                else
                {
                    chainRenderer.positionCount = 2;
                    chainRenderer.SetPosition(1, WeaponGeometry.position);
                    chainRenderer.SetPosition(0, _GetThrowTransform().position);
                }
            }
            else
            {
                // Once fully blended out, the hook is hidden and the throw transform is passed to
                // Defaults.
                hookObject.gameObject.SetActive(false);
                _GetThrowTransform().Defaults(true, true, false);
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData eventData)
        {
            switch (effectEvent)
            {
                case (HeroWeaponEffect_Axe.c_hookThrowResponse):
                    {
                        // A missing vector skips the orbit but still marks the weapon hooked. If
                        // no motion is running, _HeavyAttackRoutine then reads this as a miss at
                        // once.
                        var vece = eventData as Vector3EventData;
                        if (vece != null) _PlayHookMotion(vece.value);

                        // This is set after _PlayHookMotion on purpose. StartCoroutine runs
                        // _HookMotionRoutine up to its first yield immediately, so _motionRunning
                        // is already true when _HeavyAttackRoutine wakes on this flag, and its
                        // miss test does not fire early.
                        _weaponHooked = true;
                        break;
                    }
                case (HeroWeaponEffect_Axe.c_hookThrowHit):
                    {
                        var vece = eventData as Vector3EventData;
                        if (vece == null) return;

                        // The y component carries the hit target's entity id, not a height. The id
                        // is looked up here, and _FreezeHookAtPosition rebuilds the height.
                        _FreezeHookAtPosition(vece.value, GameManagers.Targeting.GetAttackTargetById(new EntityId((uint)vece.value.y)));
                        _hookHit = true;

                        break;
                    }
                default:
                    {
                        base.ItemEffectEventHandler(effectEvent, eventData);
                        break;
                    }
            }
        }

        protected override IEnumerator _AttackRoutine()
        {
            // Starts at the queued step, or at 1 if none is queued. It then waits for the phase to
            // leave Return and come back before stopping the action.
            _nextAttkPhase = (_nextAttkPhase == 0) ? 1 : _nextAttkPhase;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(_nextAttkPhase));

            // The first wait skips frames where the phase is still Return from before the request.
            // Without it, the second wait would pass at once and end the attack immediately.
            yield return new WaitUntil(() => (_localAttackPhase != PhaseReturn));
            yield return new WaitUntil(() => (_localAttackPhase == PhaseReturn));

            StopAction((int)HeroWeapon.WeaponAction.Attack);
        }
        protected override IEnumerator _HeavyAttackRoutine()
        {
            _hookHit = false;
            _hookStrikeReady = false;

            if (_avatar.IsLocalPlayer)
            {
                // This assist angle stays in effect until StopAction restores the angle captured
                // in Setup.
                _controller.maxAssistAngle = _paramAxe.hookThrowAimAssist; // Magic aim assist!

                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                    IntEventData.Create(PhaseHeavy_0));
            }

            // The roots are applied only after the throw response has arrived.
            yield return new WaitUntil(() => _weaponHooked);

            if (_avatar.IsLocalPlayer)
            {
                MovementRoot = true;
                RotationRoot = true;
                EvadeRoot = true;
            }

            // Continues on a hit, or once the orbit ends without one. _FreezeHookAtPosition also
            // clears _motionRunning, so _hookHit alone decides which branch runs.
            yield return new WaitUntil(() => (_hookHit || !_motionRunning));

            if (_hookHit)
            {
                if (_avatar.IsLocalPlayer)
                {
                    // Hook hit something...

                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                        IntEventData.Create(PhaseHeavy_2));

                    EvadeRoot = true;
                    // Speed ramps linearly from 0 to hookPullSpeed times AttackSpeed over
                    // hookPullFullSpeedTime seconds, then holds, because Mathf.Lerp clamps its
                    // fraction.
                    float accTime = _paramAxe.hookPullFullSpeedTime;
                    float spdCurrent = 0.0f;

                    // Distance is measured on the XZ plane and never falls below
                    // hookThrowMinRange. While that range is positive, this keeps initialDistance
                    // above zero for the division in the loop.
                    float remainingDistance =
                        Mathf.Max(VectorMath.V3DeltaMagnitudeXZ(_controller.Transform.position,
                        motionObject.Transform.position), _paramAxe.hookThrowMinRange); // Min hook throw range
                    float initialDistance = remainingDistance;

                    Vector3 newOwnerPos = transform.position;
                    Vector3 initialPos = transform.position;

                    float t = 0.0f;
                    bool ending = false;

                    while (remainingDistance > 0.0f)
                    {
                        spdCurrent = Mathf.Lerp(0.0f, _paramAxe.hookPullSpeed * AttackSpeed, t / accTime);
                        remainingDistance -= spdCurrent * Time.fixedDeltaTime;

                        // Teleport hero
                        Vector3 ownerPosOffset = -(initialPos - motionObject.Transform.position).normalized;
                        // The hero moves along the line from the start toward a point
                        // hookThrowMinRange short of the hook, by the fraction of distance
                        // covered. With initialDistance 10 and 5 remaining, it stands halfway.
                        // Vector3.Lerp clamps, so a negative remainder stays at the end point.
                        newOwnerPos = Vector3.Lerp(initialPos, motionObject.Transform.position - ownerPosOffset * _paramAxe.hookThrowMinRange,
                            1.0f - (remainingDistance / initialDistance));
                        // Only x and z are driven; the hero's current height is kept.
                        _controller.MoveToPosition(newOwnerPos.WithY(_controller.Transform.position.y));

                        yield return new WaitForFixedUpdate();
                        t += Time.deltaTime;

                        // Once the remaining distance is below hookThrowMinRange, the pull's end
                        // stage is requested a single time while the pull finishes.
                        if (!ending && remainingDistance < _paramAxe.hookThrowMinRange)
                        {
                            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                                IntEventData.Create(PhaseHeavy_3));
                            ending = true;
                        }
                    }

                    yield return new WaitUntil(() => (_localAttackPhase == PhaseHeavy_3));

                    RotationRoot = false;
                    MovementRoot = false;

                    bool _strikeListener = false;
                    bool _strike = false;

                    // High damage priority lasts through the strike window. It is reset when a
                    // strike starts, on HeavyAttackStop, or in StopAction.
                    _avatar.AvatarState.SetDamageReceiverPriority(DamagePriority.High);

                    // Melee strike stage logic //
                    while (_localAttackPhase != PhaseReturn)
                    {
                        // Until the phase returns, attack input during the open window starts the
                        // strike. _strikeListener remembers that the window opened, so EvadeRoot
                        // is dropped only after the window has closed again.
                        if (_hookStrikeReady && (_controller.PrimaryAttack || _controller.SecondaryAttack))
                        {
                            EvadeRoot = true;
                            _strike = true;
                            break;
                        }

                        if (_hookStrikeReady) _strikeListener = true;
                        else if (_strikeListener) EvadeRoot = false;

                        yield return null;
                    }

                    // Melee strike stage execution //
                    if (_strike)
                    {
                        _avatar.AvatarState.ResetDamageReceiverPriority();

                        // Requests the final phase and waits until it is reached, so the Return
                        // wait below starts from there.
                        _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                            IntEventData.Create(PhaseHeavy_3_End));

                        if (_inputFeedback && attackHitVibration != null)
                        {
                            _inputFeedback.PlayVibrationCurve(attackHitVibration.GetCurve(CurveType.Vibration));
                        }

                        yield return new WaitUntil(() => _localAttackPhase == PhaseHeavy_3_End);
                    }
                }
            }
            else
            {
                // Hook missed...

                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                    IntEventData.Create(PhaseReturn));
            }

            // Every branch ends by waiting for Return and then stopping the heavy action, which
            // runs the cleanup in StopAction.
            yield return new WaitUntil(() => _localAttackPhase == PhaseReturn);
            StopAction((int)HeroWeapon.WeaponAction.HeavyAttack);
        }

        private Transform _GetThrowTransform()
        {
            // The transform is looked up by name on first use and cached. If the lookup returns
            // null, it is retried on the next call.
            if (_geoHookTransform == null)
            {
                _geoHookTransform = _heroGeo.GetComponent<TransformsCollection>().GetTransform(geoHookName);
            }

            return _geoHookTransform;
        }

        private Transform _GetLeftHoldTransform()
        {
            if (_leftHandHold == null)
            {
                _leftHandHold = _heroGeo.GetComponent<TransformsCollection>().GetTransform(leftHandHold);
            }

            return _leftHandHold;
        }

        private void _PlayHookMotion(Vector3 dir)
        {
            // Only one orbit routine runs at a time; a new response stops the old one before
            // storing the new direction.
            if (_hookMotionRoutine != null) StopCoroutine(_hookMotionRoutine);

            _hookThrowDirection = dir;
            _hookMotionRoutine = StartCoroutine(_HookMotionRoutine());
        }

        private void _FreezeHookAtPosition(Vector3 pos, AttackTarget target)
        {
            motionObject.Stop();
            _motionRunning = false;

            if (_hookMotionRoutine != null) StopCoroutine(_hookMotionRoutine);

            _hookHitTarget = target;

            if (target)
            {
                // The x and z of pos are kept as an offset from the target's ballistic point,
                // while y becomes minus half that point's height, so the hook sits at half its
                // height. A ballistic point at y 2 gives offset y -1 and hook y 1.
                _hookHitOffset = pos.WithY(-(_hookHitTarget.GetBallisticPoint().y) * 0.5f);

                motionObject.transform.position = _hookHitTarget.GetBallisticPoint() + _hookHitOffset;
            }
            else
            {
                // With no target found, pos is used as a world point, 6 units above the hero.
                motionObject.transform.position = pos.WithY(transform.position.y + 6);
            }
        }

        private IEnumerator _HookMotionRoutine()
        {
            Vector3[] hookMotionData = null;

            // Stops any earlier orbit, then builds fresh motion data from the hero's position at
            // weapon height, the throw direction and the avatar id.
            motionObject.Stop();

            HeroWeaponEffect_Axe.FillHookMotionData(ref hookMotionData, _paramAxe,
                transform.position.WithY(WeaponGeometry.position.y),
                _hookThrowDirection, _avatar.AvatarState.Id);

            motionObject.Setup(hookMotionData);
            motionObject.Play();
            _motionRunning = true;

            // Unparented so the orbit moves in world space instead of following the hero.
            motionObject.transform.SetParent(null);

            // The routine advances on the spun angle. At 80 degrees the local player requests
            // phase 4. At 100 the evade root is dropped if the phase is still 3 or 4. At 170 the
            // orbit ends, unless a hit has stopped this routine first.
            yield return new WaitUntil(() =>
            motionObject.GetSpunAngles() >= 45.0f);

            yield return new WaitUntil(() =>
            motionObject.GetSpunAngles() >= 80.0f);

            if (_avatar.IsLocalPlayer)
            {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                    IntEventData.Create(PhaseHeavy_1));
            }

            yield return new WaitUntil(() =>
            motionObject.GetSpunAngles() >= 100.0f);

            if (_localAttackPhase == PhaseHeavy_0 
                || _localAttackPhase == PhaseHeavy_1)
            {
                EvadeRoot = false;
            }

            yield return new WaitUntil(() =>
            motionObject.GetSpunAngles() >= 170.0f);

            // Clearing _motionRunning here is what _HeavyAttackRoutine reads as a miss. The object
            // then goes back under the weapon.
            motionObject.Stop();
            _motionRunning = false;

            motionObject.transform.SetParent(transform);
        }
    }
}
