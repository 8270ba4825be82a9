/*
 * Drives a dice-shaped boss weapon with three moves: a tongue volley that launches projectiles
 * from the geometry's side weapon slots, a roll that tips the body 90 degrees onto a neighbouring
 * face and sends a ground hit, and a rage dash that bounces off walls. Only the local player's
 * copy moves the controller and sends the hit and launch events; other copies play the animations
 * and wait out the same timings. Setup must run before anything else, because it loads the config,
 * the collider sizes and the peak height that Update, the roll routines and the interrupt checks
 * read. Roll state (_rollProgress, the rotation pairs, _rolling and _unrolling) is shared by the
 * roll and unroll coroutines, StopAction and CanBeInterruptedBy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class BossWeapon_Dice : BossWeapon
    {
        [Header("Dice Settings")]
        public float bossSize = 16f;
        
        #region RemoteEvents
        /// <summary>
        /// Command ids carried in ToRemote events; OnItemEvent casts commandId back to this enum,
        /// so RollData travels as 0.
        /// </summary>
        private enum RemoteEvents : int
        {
            RollData,
        }
        #endregion
        #region Objects Visual Feedback
        [Header("Tongue Attack")]
        public GameFxAssetReference tongue;
        public GameFxAssetReference tongueHit;
        public GameFxAssetReference tongueSpawn;
        /// <summary>
        /// Markers placed at telegraphed tongue targets; ItemEffectEventHandler sizes each one from
        /// the current spread.
        /// </summary>
        public ObjectPool _rangedSpritePool;
        /// <summary>
        /// rollCurve maps linear roll progress (0 to 1) to the eased value used for both position
        /// and rotation; rollHeightCurve maps that eased value to how far the root bone is lifted
        /// toward its peak, and airLiftCurve scales airLift into an extra upward offset on the
        /// controller target.
        /// </summary>
        public AnimationCurve rollCurve;
        public AnimationCurve rollHeightCurve;
        public AnimationCurve airLiftCurve;
        public BoxCollider pushArea;
        public GameFxAssetReference hitGround;
        public GameFxAssetReference upgradedHitGround;
        #endregion
        #region Attack Settings
        [Header("Melee Attack")]
        [HideInInspector]
        public float rollTime = 1f;
        [Space]
        public float airLift = .5f;
        [Range(0, 1)]
        public float damageTrigger = .5f;
        [Space]
        public float specialEnterAnimTime = .45f;
        public float specialExitAnimTime = .3f;
        [Range(0, 1)]
        [Header("Anim Events")]
        public float meleeGroundHitTiming = .9f;
        public string meleeGroundHit = "GroundHit";
        /// <summary>
        /// Event names passed to the geometry's animation event handler: the first when the dash
        /// ends, the second on each wall bounce.
        /// </summary>
        public string specialLoopEnd = "SpecialLoopEnd";
        public string specialWallImpact = "WallImpact";
        #endregion
        #region Special Attack Trigger
        [Header("Special Attack")]
        public TriggerRelay specialAttackTrigger;
        /// <summary>
        /// Moved with MovePosition each fixed step so the relay tracks the controller at the offset
        /// captured in Setup.
        /// </summary>
        public Rigidbody specialAttackTriggerRigidbody;
        [Space]
        public GameFxAssetReference wallHit;
        public GameFx[] specialSpinFx;
        [Space]
        public GameObject specialDirection;
        #endregion
        #region Feedback
        [Header("Feedback")]
        public CurveSet rollHitVibration;
        public CurveSet rollHitCameraShake;
        public CurveSet rageWallImpactVibration;
        public CurveSet rageWallImpactCameraShake;
        #endregion
        #region Private Attack Data
        #region Melee
        /// <summary>
        /// Handles kept so a new request or StopAction can stop a roll or unroll that is still
        /// running.
        /// </summary>
        private Coroutine _rollRoutine;
        private Coroutine _unrollRoutine;
        /// <summary>
        /// False during the first part of the tongue attack; CanBeInterruptedBy returns it when a
        /// roll is requested while the attack plays.
        /// </summary>
        private bool _toungueAttackInterruptable = true;
        #endregion
        /// <summary>
        /// Written by the collision callback and consumed by the dash loop on its next fixed step;
        /// while the flag is set, further collisions are ignored, so only the first one since the
        /// last step counts.
        /// </summary>
        private bool _specialCollisionFlag;
        private Collision _specialCollisionData;
        /// <summary>
        /// Latest cursor heading reported during the dash; the dirty flag makes the loop steer
        /// toward it once per report.
        /// </summary>
        private Vector3 _specialCursorDirection;
        private bool _specialCursorDirectionIsDirty;
        #endregion
        /// <summary>
        /// Resting orientation the next roll starts from. It becomes the roll's target once
        /// progress passes meleeUnrollThreshold, and OnPoseReset sets it back to identity.
        /// </summary>
        private Quaternion _desiredGeometryRotation = Quaternion.identity;
        #region Private Variables
        /// <summary>
        /// World offset from the boss to the trigger, captured once in Setup and reapplied every
        /// dash step.
        /// </summary>
        private Vector3 _specialAttackTriggerOffset;
        #region RollData
        private bool _waitingForRollData;
        private bool _rollDataSet;
        /// <summary>
        /// Time the roll loop starts from; both paths set it to 0 before a roll.
        /// </summary>
        private float _rollTimeOffset;
        /// <summary>
        /// Linear roll fraction from 0 to 1. A value above 0 when a new roll starts means the body
        /// is still partly tipped, which makes the next roll unroll first.
        /// </summary>
        private float _rollProgress;
        private Vector3 _rollDirection;
        /// <summary>
        /// Full box size and the half-size it shrinks toward while airborne; both are set in Setup.
        /// </summary>
        private Vector3 _initialRollColliderSize;
        private Vector3 _scaledRollColliderSize;
        private float _peakGeometryHeight;
        private Quaternion _initialRollRotation;
        private Quaternion _targetRollRotation;
        private bool _remoteUnroll;
        private Quaternion _initialUnrollRotation;
        private Quaternion _targetUnrollRotation;
        /// <summary>
        /// Controller positions at the start and end of the roll; the end is the start plus the
        /// roll direction times bossSize.
        /// </summary>
        private Vector3 _initialRollPosition;
        private Vector3 _targetRollPosition;
        /// <summary>
        /// Flags read by StopAction and CanBeInterruptedBy; _RollRoutine also waits while
        /// _unrolling is set.
        /// </summary>
        private bool _rolling = false;
        private bool _unrolling = false;
        #endregion
        #endregion
        #region Network Event Cache
        /// <summary>
        /// Payload objects cached and reused instead of being allocated per send; Setup assigns
        /// their command ids.
        /// </summary>
        private AvatarItem.EffectParamsEventData _rollEventData = new AvatarItem.EffectParamsEventData(
            AvatarItemEffectRoutine.EV_SetItemVariableEx,
            17
            );
        /// <summary>
        /// Refilled by _RollRoutine with the roll's end position in data[0..2], its direction in
        /// data[3..5] and the damage type in ids[0].
        /// </summary>
        private AvatarItem.EffectParamsEventData _rollHitEventData = new AvatarItem.EffectParamsEventData(
            AvatarItemEffectRoutine.EV_SetItemVariableEx,
            6
            );
        /// <summary>
        /// First collider of the avatar's player collision, cast to a box; Setup assigns it only
        /// when AvatarState and PlayerCollision exist.
        /// </summary>
        private BoxCollider _playerCollider;
        /// <summary>
        /// Position at the last airborne Update, used to pick which horizontal axis the collider
        /// shrinks on.
        /// </summary>
        private Vector3 _lastAvatarPosition = Vector3.zero;
        #endregion
        #region SpawnTongues
        private BossWeaponParams_Dice _config;
        #endregion
        #region RemoteData
        /// <summary>
        /// One decoded roll snapshot: whether it is an unroll, the linear progress, and the start
        /// and end rotations of both the unroll and the roll.
        /// </summary>
        public class RollData
        {
            public bool unroll;
            public float progress;
            public Quaternion startUnroll;
            public Quaternion endUnroll;
            public Quaternion startRoll;
            public Quaternion endRoll;
        }
        /// <summary>
        /// Created only for non-local avatars in Setup; OnItemEvent adds a snapshot for each
        /// RollData command it receives.
        /// </summary>
        private Queue<RollData> _rollData;
        #endregion
        #region PooledPropertyVariables
        /// <summary>
        /// Set while Update shrinks the collider, so the full size is restored exactly once after
        /// the root bone lands.
        /// </summary>
        private bool _resetColliderSize;
        /// <summary>
        /// Next free slot in the launch event pool. It is reset at the start of each volley, so
        /// events are reused across volleys and the pool only grows to the largest volley.
        /// </summary>
        private int _tongueEventIdx = 0;
        private List<AvatarItem.EffectParamsEventData> _launchTonguesEventDataPool = new List<AvatarItem.EffectParamsEventData>();
        #endregion

        #region Properties
        /// <summary>
        /// Scaled by the base helper from the config's tongue duration, so it is only valid after
        /// Setup.
        /// </summary>
        public override float PrimaryAttackTime
        {
            get { return _GetPrimaryAttackTime(_config.tongueAttackDuration); }
        }

        public override float SecondaryAttackTime
        {
            get { return _GetSecondaryAttackTime(rollTime); }
        }

        /// <summary>
        /// Setting true also tells other copies through an Upgrade command; setting false only
        /// changes the base value.
        /// </summary>
        public override bool IsUpgraded
        {
            get { return base.IsUpgraded; }
            set
            {
                base.IsUpgraded = value;
                if (value == true)
                {
                    _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.Upgrade;
                    _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);
                }
            }
        }
        #endregion

        #region Setup
        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            // The config is fetched with as, so it must be a BossWeaponParams_Dice; every later
            // _config read depends on it.
            _config = MatchMode.Parameters.GetBossWeapon(parameters.name) as BossWeaponParams_Dice;
            rollTime = _config.meleeRollTime;
            specialAttackTrigger.gameObject.SetActive(false);

            _specialAttackTriggerOffset = specialAttackTrigger.transform.position - transform.position;
            
            // Halving each axis gives the narrowest footprint: a 16×16×16 box shrinks toward 8×8×8
            // at the peak lift.
            if (_avatar.AvatarState && _avatar.AvatarState.PlayerCollision)
            {
                _playerCollider = (BoxCollider)_avatar.AvatarState.PlayerCollision.Colliders[0];
                _initialRollColliderSize = _playerCollider.size;
                _scaledRollColliderSize = _initialRollColliderSize / 2f;
            }
            _rollEventData.commandId = (int)RemoteEvents.RollData;
            _rollHitEventData.commandId = 0;
            // Only non-local copies receive roll snapshots, so only they get a queue.
            if(!_avatar.IsLocalPlayer)
            {
                _rollData = new Queue<RollData>();
            }
            // bossSize × 1.414 is about the face diagonal, so this is half the diagonal minus half
            // the side, the extra height of a cube's centre balanced on an edge. With 16: (22.624
            // − 16) / 2 = 3.312.
            _peakGeometryHeight = ((bossSize * 1.414f) - bossSize) / 2f;
            _lastAvatarPosition = _avatar.transform.position;
        }
        #endregion

        #region Base Overrides
        /// <summary>
        /// Drops actions the base reports unavailable. For a special primary trigger it sets the
        /// flag the special routine polls, then the base handles the action as usual.
        /// </summary>
        public override void PlayAction(int actionId)
        {
            BossWeapon.WeaponAction action = (BossWeapon.WeaponAction)actionId;
            if (!IsWeaponAvailable(action))
            {
                return;
            }
            if(action == WeaponAction.SpecialAttackPrimaryTrigger)
            {
                _specialPrimaryTrigger = true;
            }
            base.PlayAction(actionId);
        }

        /// <summary>
        /// Ignores actions that are not playing, lets the base stop the action, then undoes this
        /// weapon's own state.
        /// </summary>
        public override void StopAction(int actionId)
        {
            if (!IsActionPlaying(actionId))
            {
                return;
            }

            base.StopAction(actionId);
            WeaponAction action = (WeaponAction)actionId;
            switch (action)
            {
                case WeaponAction.Attack:
                    _toungueAttackInterruptable = true;
                    break;
                // Stops both roll coroutines, gives the controller back ground checks and gizmo
                // snapping, and restores the collider. _rollProgress is not cleared here, so a
                // roll cut short leaves progress above 0 and the next roll unrolls first.
                case WeaponAction.SecondaryAttack:
                    if (_unrolling == true)
                    {
                        _unrolling = false;
                        if (_unrollRoutine != null)
                        {
                            StopCoroutine(_unrollRoutine);
                        }
                    }
                    if (_rolling == true)
                    {
                        _rolling = false;
                        if (_rollRoutine != null)
                        {
                            StopCoroutine(_rollRoutine);
                        }
                    }
                    if (_avatar.IsLocalPlayer == true)
                    {
                        BossController.instance.groundRaycheck = true;
                        BossController.instance.snapControllerGizmo = true;
                    }
                    if(_playerCollider)
                    {
                        _playerCollider.size = _initialRollColliderSize;
                    }
                    _waitingForRollData = false;
                    break;
            }
        }

        /// <summary>
        /// Decodes RollData commands: ids[0] nonzero means unroll, and floats are read in order as
        /// x, y, z, w for startUnroll, endUnroll, startRoll and endRoll, then progress. A sender
        /// must therefore write seventeen floats in that layout.
        /// </summary>
        public override void OnItemEvent(int eventId, IEventData data)
        {
            base.OnItemEvent(eventId, data);
            AvatarItem.ItemEvent e = (AvatarItem.ItemEvent)eventId;
            int idx = 0;
            switch (e)
            {
                case AvatarItem.ItemEvent.ToRemote:
                    AvatarItem.EffectParamsEventData d = data as AvatarItem.EffectParamsEventData;
                    float[] floats = d.data;
                    RemoteEvents eventCommand = (RemoteEvents)d.commandId;
                    switch (eventCommand)
                    {
                        case RemoteEvents.RollData:
                            RollData r = new RollData()
                            {
                                unroll = d.ids[0] == 0 ? false : true,
                                startUnroll = new Quaternion(floats[idx++], floats[idx++], floats[idx++], floats[idx++]),
                                endUnroll = new Quaternion(floats[idx++], floats[idx++], floats[idx++], floats[idx++]),
                                startRoll = new Quaternion(floats[idx++], floats[idx++], floats[idx++], floats[idx++]),
                                endRoll = new Quaternion(floats[idx++], floats[idx++], floats[idx++], floats[idx++]),
                                progress = floats[idx++]
                            };
                            _rollData.Enqueue(r);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the telegraph for tongue targets: on a damage telegraph whose ids[0] is 0 it
        /// places a pooled marker at data[0..2].
        /// </summary>
        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
            AvatarItemEffect.EventData d = data as AvatarItemEffect.EventData;
            if (d == null)
            {
                return;
            }
            if(effectEvent == BossWeaponEffect.c_ItemEffectEvent_DamageTelegraph && d.ids[0] == 0)
            {
                float spread = IsUpgraded ? _config.upgradedTongueTargetSpread : _config.tongueTargetSpread;
                GameObject sprite = _rangedSpritePool.Get();
                sprite.transform.position = new Vector3(d.data[0], d.data[1], d.data[2]);
                // Scaled to twice the spread, the diameter of the square tongues can land in; a
                // spread of 3 gives a marker 6 units across.
                sprite.transform.localScale = new Vector3(spread * 2f, spread * 2f, spread * 2f);
                sprite.SetActive(true);
            }
        }

        /// <summary>
        /// Clears progress and the resting rotation, so the next roll starts from identity and
        /// skips the unroll step.
        /// </summary>
        public void OnPoseReset()
        {
            _rollProgress = 0f;
            _desiredGeometryRotation = Quaternion.identity;
        }

        /// <summary>
        /// Decides whether a new roll or special may cut into whatever is playing. A special
        /// already running blocks a roll, and the tongue attack allows one only after its lock
        /// period.
        /// </summary>
        public override bool CanBeInterruptedBy(int actionId)
        {
            WeaponAction action = (WeaponAction)actionId;
            switch (action)
            {
                case WeaponAction.SecondaryAttack:
                    if (IsActionPlaying((int)WeaponAction.SpecialAttack)) {
                        return false;
                    }
                    if (IsActionPlaying((int)WeaponAction.Attack))
                    {
                        return _toungueAttackInterruptable;
                    }
                    // Unrolling touches the collider size, so don't interrupt that
                    if (_unrolling == true)
                    {
                        return false;
                    }
                    if (IsActionPlaying((int)WeaponAction.SecondaryAttack))
                    {
                        // Past meleeUnrollThreshold the current roll is committed and cannot be
                        // replaced.
                        if (_rollProgress > _config.meleeUnrollThreshold)
                        {
                            return false;
                        }
                        float fwdDot;
                        float rightDot;
                        Vector3 direction = _GetDirectionToTarget(out fwdDot, out rightDot);
                        // Both directions are snapped to the boss's axes, so the angle is 0, 90 or
                        // 180 degrees; under 60 means the same axis, which is refused, while turns
                        // and reversals pass.
                        if (Vector3.Angle(_rollDirection, direction) < 60f)
                        {
                            return false;
                        }
                    }
                    return true;
                // A special needs rage and no special or tongue attack in progress. A running
                // unroll is stopped inside this check, so a true answer also ends it.
                case WeaponAction.SpecialAttack:
                    if (CanUseSpecialAttack == false)
                    {
                        return false;
                    }
                    if (IsActionPlaying((int)WeaponAction.SpecialAttack) ||
                        IsActionPlaying((int)WeaponAction.Attack))
                    {
                        return false;
                    }
                    if (_unrolling == true)
                    {
                        _unrolling = false;
                        if (_unrollRoutine != null)
                        {
                            StopCoroutine(_unrollRoutine);
                        }
                    }
                    return true;
            }
            return base.CanBeInterruptedBy(actionId);
        }
        #endregion

        #region Special
        /// <summary>
        /// Subscribed to the cursor only for the length of the dash.
        /// </summary>
        private void OnDirectionUpdated(Vector3 newDirection)
        {
            _specialCursorDirection = newDirection;
            _specialCursorDirectionIsDirty = true;
        }

        /// <summary>
        /// Keeps the first collision until the dash loop consumes it and clears the flag.
        /// </summary>
        private void SpecialCollisionEnter(Collision other)
        {
            if (_specialCollisionFlag == true)
            {
                return;
            }
            _specialCollisionFlag = true;
            _specialCollisionData = other;
        }
        #endregion

        /// <summary>
        /// Snaps the cursor's desired direction to the closest of ±forward and ±right of the boss
        /// and returns the raw dot products for the rotation choice. Ties go to right because the
        /// comparison is strict. With fwdDot −0.8 and rightDot 0.3 the result is −forward; a zero
        /// direction gives +right, since Mathf.Sign(0) is 1.
        /// </summary>
        private Vector3 _GetDirectionToTarget(out float fwdDot, out float rightDot)
        {
            Vector3 direction = ((DirectionalBossCursor)BossController.instance.Cursor).DesiredDirection;
            fwdDot = Vector3.Dot(direction, _transform.forward);
            rightDot = Vector3.Dot(direction, _transform.right);
            if (Mathf.Abs(fwdDot) > Mathf.Abs(rightDot))
            {
                return Mathf.Sign(fwdDot) * _transform.forward;
            }
            return Mathf.Sign(rightDot) * _transform.right;
        }

        /// <summary>
        /// Same snapping rule, applied to a supplied movement direction instead of the cursor; used
        /// for non-local rolls.
        /// </summary>
        private Vector3 _GetDirectionToMovement(out float fwdDot, out float rightDot, Vector3 direction)
        {
            fwdDot = Vector3.Dot(direction, _transform.forward);
            rightDot = Vector3.Dot(direction, _transform.right);
            if (Mathf.Abs(fwdDot) > Mathf.Abs(rightDot))
            {
                return Mathf.Sign(fwdDot) * _transform.forward;
            }
            return Mathf.Sign(rightDot) * _transform.right;
        }

        /// <summary>
        /// While the root bone is lifted more than 0.01, shrinks the box along the horizontal axis
        /// the avatar moved most on since the last lifted frame, in proportion to the lift. With a
        /// peak of 3.312 and a lift of 1.656 the lerp is 0.5, so an x size of 16 becomes 12 while y
        /// and z stay 16.
        /// </summary>
        private void Update()
        {
            float yValue = _avatar.Geometry.rootBone.transform.localPosition.y;
            if (yValue > 0.01f)
            {
                // Each frame starts again from the full size, so only one axis is shrunk at a
                // time; equal movement on x and z picks z.
                Vector3 size = _initialRollColliderSize;
                float lerpAmount = Mathf.Clamp01(yValue / _peakGeometryHeight);

                Vector3 posDiff = _avatar.transform.position - _lastAvatarPosition;
                if (Mathf.Abs(posDiff.x) > Mathf.Abs(posDiff.z))
                {
                    size.x = Mathf.Lerp(_initialRollColliderSize.x, _scaledRollColliderSize.x, lerpAmount);
                }
                else
                {
                    size.z = Mathf.Lerp(_initialRollColliderSize.z, _scaledRollColliderSize.z, lerpAmount);
                }

                _playerCollider.size = size;
                _resetColliderSize = true;

                _lastAvatarPosition = _avatar.transform.position;
            }
            else
            {
                // After landing, the full size is restored once instead of being written every
                // frame.
                if (_resetColliderSize)
                {
                    _playerCollider.size = _initialRollColliderSize;
                    _resetColliderSize = false;
                }
            }
        }

        #region Tounge Attack
        /// <summary>
        /// Local copy: announces the start, locks interruption, fires the volley concurrently,
        /// unlocks after tongueAttackInterruptableAfter, waits out the rest of the duration, then
        /// announces the end. Other copies reach StopAction in the same frame they start the
        /// animation.
        /// </summary>
        protected override IEnumerator _AttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Attack, BoolEventData.c_True);
            BossGeometry_Dice diceGeometry = (BossGeometry_Dice)_avatar.Geometry;
            if (_avatar.IsLocalPlayer)
            {
                _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.PrimaryAttackStart;
                _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);
          
                _toungueAttackInterruptable = false;

                StartCoroutine(_SpawnTongues(diceGeometry));
                // Each wait is scaled by the same helper PrimaryAttackTime uses, splitting the
                // duration at the interruptible point.
                yield return new WaitForSeconds(_GetPrimaryAttackTime(_config.tongueAttackInterruptableAfter));
                _toungueAttackInterruptable = true;
                yield return new WaitForSeconds(_GetPrimaryAttackTime(_config.tongueAttackDuration - _config.tongueAttackInterruptableAfter));

                _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.PrimaryAttackEnd;
                _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);
            }
            StopAction((int)WeaponAction.Attack);
        }

        /// <summary>
        /// Hands out pooled launch events in order and creates one only when the index passes the
        /// end of the pool. The projectile, hit and spawn fx ids are fixed at creation, so only
        /// source and target data change per use. A first volley of 6 creates 6 events; a later
        /// volley of 4 reuses the first 4.
        /// </summary>
        private AvatarItem.EffectParamsEventData _GetTongueEventData()
        {
            AvatarItem.EffectParamsEventData d = null;
            if(_tongueEventIdx >= _launchTonguesEventDataPool.Count)
            {
                d = new AvatarItem.EffectParamsEventData(
                    AvatarItemEffectRoutine.EV_LaunchProjectile,
                    6);
                d.commandId = (int)BossWeaponEffect_Dice.UpdateType.LaunchTongue;
                d.ids[(int)EventData_LaunchProjectile.IDIndex.Id] = (ushort)(int)tongue;
                d.ids[(int)EventData_LaunchProjectile.IDIndex.EffectId] = (ushort)(int)tongueHit;
                d.ids[(int)EventData_LaunchProjectile.IDIndex.SpawnFxId] = (ushort)(int)tongueSpawn;
                _launchTonguesEventDataPool.Add(d);
            } else {
                d = _launchTonguesEventDataPool[_tongueEventIdx];
            }
            _tongueEventIdx++;
            return d;
        }

        /// <summary>
        /// Fires point i of every slot in round i, then waits, so slots fire interleaved rather
        /// than one slot at a time. With slots of 3, 2 and 1 points, rounds fire 3, 2 and 1 tongues
        /// with a wait of interval/3 after each round. With no points, maxLength is 0 and the loop,
        /// including its division, never runs.
        /// </summary>
        private IEnumerator _SpawnTongues(BossGeometry_Dice diceGeometry)
        {
            List<BossGeometry_Dice.WeaponSlots> slots = diceGeometry.GetSideWeaponSlots();
            _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.TongueAttackStart;
            _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);
            int maxLength = 0;
            foreach (BossGeometry_Dice.WeaponSlots w in slots)
            {
                if (w.points.Length > maxLength)
                {
                    maxLength = w.points.Length;
                }
            }
            _tongueEventIdx = 0;
            for (int i = 0; i < maxLength; i++)
            {
                foreach (BossGeometry_Dice.WeaponSlots w in slots)
                {
                    if (w.points.Length > i)
                    {
                        Vector3 pos = w.points[i];

                        AvatarItem.EffectParamsEventData d = _GetTongueEventData();
                        d.data[(int)EventData_LaunchProjectile.DataIndex.SourceX] = pos.x;
                        d.data[(int)EventData_LaunchProjectile.DataIndex.SourceY] = pos.y;
                        d.data[(int)EventData_LaunchProjectile.DataIndex.SourceZ] = pos.z;
                        // Each slot aims its tongues the configured distance out along its face
                        // pointer, measured from the weapon's position.
                        Vector3 target = transform.position + (w.facePointer.forward * (IsUpgraded ? _config.upgradedTongueTargetDistance : _config.tongueTargetDistance) );
                        float tongueTargetSpread = IsUpgraded ? _config.upgradedTongueTargetSpread : _config.tongueTargetSpread;
                        // Horizontal jitter stays within ±spread on x and z, matching the marker
                        // size ItemEffectEventHandler uses.
                        target += new Vector3(
                            Random.Range(-tongueTargetSpread, tongueTargetSpread),
                            Random.Range(0, 1),
                            Random.Range(-tongueTargetSpread, tongueTargetSpread));
                        d.data[(int)EventData_LaunchProjectile.DataIndex.TargetX] = target.x;
                        d.data[(int)EventData_LaunchProjectile.DataIndex.TargetY] = target.y;
                        d.data[(int)EventData_LaunchProjectile.DataIndex.TargetZ] = target.z;
                        _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.EffectCommandParams, id, d);
                    }
                }
                yield return new WaitForSeconds(_config.tongueAttackSpawnInterval / maxLength);
            }
        }
        #endregion
        #region Roll Attack
        /// <summary>
        /// Picks the roll direction (cursor for the local player, movement otherwise) and builds
        /// the target as a 90 degree turn stacked on the resting rotation.
        /// </summary>
        private void _ComputeRollRotations(Vector3 moveDir)
        {
            float fwdDot, rightDot;
            if(_avatar.IsLocalPlayer == true)
            {
                _rollDirection = _GetDirectionToTarget(out fwdDot, out rightDot);
            } else
            {
                _rollDirection = _GetDirectionToMovement(out fwdDot, out rightDot, moveDir);
            }
            _initialRollRotation = _desiredGeometryRotation;
            // Forward or back turns about ±X and right or left about ∓Z, the sign taken from the
            // dominant dot. In the bone's parent frame this tips the top face toward the roll
            // direction.
            _targetRollRotation = Quaternion.AngleAxis(
                90f,
                (Mathf.Abs(fwdDot) > Mathf.Abs(rightDot)
                    ? (Mathf.Sign(fwdDot) * Vector3.right)
                    : (-Mathf.Sign(rightDot) * Vector3.forward)))
                    * _initialRollRotation;
            _rollDataSet = true;
        }

        /// <summary>
        /// Local copy: unrolls first when still partly tipped, sets up the rotation pair, then runs
        /// _RollRoutine and ends with it. Other copies count rollTime in frames and stop the
        /// action.
        /// </summary>
        protected override IEnumerator _SecondaryAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttack, BoolEventData.c_True);
            if (_avatar.IsLocalPlayer)
            {
                bool wasRolling = false;
                if(_rollProgress > 0) // We were already partially rolled back, unroll
                {
                    // The old roll pair becomes the unroll pair, so the unroll plays the previous
                    // roll backwards.
                    _initialUnrollRotation = _initialRollRotation;
                    _targetUnrollRotation = _targetRollRotation;
                    wasRolling = true;
                    _unrolling = true;
                    if (_unrollRoutine != null)
                    {
                        StopCoroutine(_unrollRoutine);
                    }
                    _unrollRoutine = StartCoroutine(_UnrollRoutine());
                }
                _ComputeRollRotations(Vector3.zero);
                _rollTimeOffset = 0f;
                float fwdDot, rightDot;
                _rollDirection = _GetDirectionToTarget(out fwdDot, out rightDot);
                // When an unroll runs first, the new roll starts from the old roll's start
                // rotation, which the unroll brings the bone back to, rather than from the resting
                // rotation.
                _initialRollRotation = wasRolling ? _initialUnrollRotation : _desiredGeometryRotation;
                _targetRollRotation = Quaternion.AngleAxis(
                    90f,
                    (Mathf.Abs(fwdDot) > Mathf.Abs(rightDot)
                        ? (Mathf.Sign(fwdDot) * Vector3.right)
                        : (-Mathf.Sign(rightDot) * Vector3.forward)))
                        * _initialRollRotation;
                yield return null;
            } else
            {
                _rollTimeOffset = 0f;
                while (_rollTimeOffset < rollTime)
                {
                    _rollTimeOffset += Time.deltaTime;
                    yield return null;
                }
                StopAction((int)WeaponAction.SecondaryAttack);
                yield break;
            }
            if (_rollRoutine != null)
            {
                StopCoroutine(_rollRoutine);
            }
            // Yielding the started coroutine makes this routine finish only when the roll does.
            yield return _rollRoutine = StartCoroutine(_RollRoutine(DamageType.SecondaryAttack));
        }

        /// <summary>
        /// Plays the roll backwards: progress falls linearly from its current value to 0 over the
        /// scaled time of rollTime × progress, and time advances in fixed steps multiplied by
        /// meleeUnrollTimeMultiplier. From progress 0.4 with rollTime 1, the lerp time is the
        /// scaled value of 0.4, and a multiplier of 2 finishes it in half that.
        /// </summary>
        private IEnumerator _UnrollRoutine()
        {
            _unrolling = true;
            _rollDataSet = false;
            float time = 0f;
            float startingRollProgress = _rollProgress;
            float lerpTime = _GetSecondaryAttackTime(rollTime * _rollProgress);
            float peakHeight = ((bossSize * 1.414f) - bossSize) / 2f;
            Quaternion initialRot = _initialUnrollRotation;
            Quaternion targetRot = _targetUnrollRotation;

            // Snaps the controller to the current roll point and turns off ground checks and gizmo
            // snapping before the unroll moves it.
            if (_avatar.IsLocalPlayer)
            {
                float xValue = rollCurve.Evaluate(_rollProgress);
                Vector3 pos = Vector3.Lerp(_initialRollPosition, _targetRollPosition, xValue) + (Vector3.up * airLift * airLiftCurve.Evaluate(xValue));

                BossController.instance.MoveTowards(pos);
                BossController.instance.snapControllerGizmo = false;
                BossController.instance.groundRaycheck = false;

                yield return null;
            }

            while (time < lerpTime)
            {
                float timeXValue = time / lerpTime;
                _rollProgress = startingRollProgress * (1 - timeXValue);
                float xValue = rollCurve.Evaluate(_rollProgress);
                float yValue = rollHeightCurve.Evaluate(xValue);
                if (_avatar.IsLocalPlayer)
                {
                    Vector3 pos = Vector3.Lerp(_initialRollPosition, _targetRollPosition, xValue) + (Vector3.up * airLift * airLiftCurve.Evaluate(xValue));
                    BossController.instance.MoveTowards(pos);
                }
                // Rotation uses the same eased value as position, so when progress reaches 0 the
                // bone is back at the unroll's start rotation.
                _avatar.Geometry.rootBone.localRotation = Quaternion.Lerp(initialRot, targetRot, xValue);
               
                _avatar.Geometry.rootBone.transform.localPosition = new Vector3(0f, Mathf.Lerp(0f, peakHeight, yValue), 0f);

                time += Time.fixedDeltaTime * _config.meleeUnrollTimeMultiplier;
                yield return new WaitForFixedUpdate();
            }
            // Final step: progress and pose are reset, the controller is sent to the roll start,
            // and ground checks come back before _unrolling is cleared, which releases a waiting
            // roll.
            _rollProgress = 0;
            if (_avatar.IsLocalPlayer)
            {
                BossController.instance.MoveTowards(_initialRollPosition);

                BossController.instance.groundRaycheck = true;
                BossController.instance.snapControllerGizmo = true;
            }
            _avatar.Geometry.rootBone.transform.localPosition = Vector3.zero;
            _avatar.Geometry.rootBone.transform.localRotation = initialRot;
            _playerCollider.size = _initialRollColliderSize;
            _unrolling = false;
        }

        /// <summary>
        /// Rotations are copied into locals before waiting, so later changes to the fields do not
        /// alter this roll.
        /// </summary>
        private IEnumerator _RollRoutine(DamageType dmgType)
        {
            Quaternion initialRot = _initialRollRotation;
            Quaternion targetRot = _targetRollRotation;

            _rollDataSet = false;

            // An unroll started by the same request runs first; the roll starts once the unroll
            // clears the flag at its end or StopAction does.
            while (_unrolling == true)
            {
                yield return null;
            }

            _rolling = true;
            _rollProgress = 0;
            float size = bossSize;
            float peakHeight = ((bossSize * 1.414f) - bossSize) / 2f;
            bool dmgTrigger = false;

            if (_avatar.IsLocalPlayer)
            {
                _initialRollPosition = BossController.instance.transform.position;
                // Example: starting at (0,0,0), rolling along a forward of (0,0,1) with bossSize
                // 16 targets (0,0,16).
                _targetRollPosition = _initialRollPosition + (_rollDirection * size);

                BossController.instance.MoveTowards(_initialRollPosition);
                BossController.instance.snapControllerGizmo = false;
                BossController.instance.groundRaycheck = false;

                yield return null;
            }
            bool hitGroundFlag = false;

            float lerpTime = _GetSecondaryAttackTime(rollTime);
            float time = _rollTimeOffset;
            bool desiredRotSet = false;
            while (time < lerpTime)
            {
                float timeXValue = time / lerpTime;
                _rollProgress = timeXValue;
                // Once past the threshold the resting rotation becomes the target, so a roll
                // stopped after this point leaves the next roll starting from the tipped
                // orientation.
                if (_rollProgress > _config.meleeUnrollThreshold && !desiredRotSet)
                {
                    desiredRotSet = true;
                    _desiredGeometryRotation = _targetRollRotation;
                }
                if (!hitGroundFlag && _rollProgress > meleeGroundHitTiming)
                {
                    if (rollHitVibration != null && _inputFeedback)
                    {
                        _inputFeedback.PlayVibrationCurve(rollHitVibration.GetCurve(CurveType.Vibration));
                    }
                    hitGroundFlag = true;
                }

                float xValue = rollCurve.Evaluate(_rollProgress);
                float yValue = rollHeightCurve.Evaluate(xValue);
                if (_avatar.IsLocalPlayer)
                {
                    if (!dmgTrigger && timeXValue > damageTrigger)
                    {
                        dmgTrigger = true;
                        _rollHitEventData.data[0] = _targetRollPosition.x;
                        _rollHitEventData.data[1] = _targetRollPosition.y;
                        _rollHitEventData.data[2] = _targetRollPosition.z;
                        _rollHitEventData.data[3] = _rollDirection.x;
                        _rollHitEventData.data[4] = _rollDirection.y;
                        _rollHitEventData.data[5] = _rollDirection.z;
                        _rollHitEventData.ids[0] = (ushort)dmgType;
                        _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _rollHitEventData);
                    }
                    // Ground position follows the eased progress between start and end, with lift
                    // added from airLiftCurve.
                    Vector3 pos = Vector3.Lerp(_initialRollPosition, _targetRollPosition, xValue) + (Vector3.up * airLift * airLiftCurve.Evaluate(xValue));
                    BossController.instance.MoveTowards(pos);
                }
                _avatar.Geometry.rootBone.localRotation = Quaternion.Lerp(initialRot, targetRot, xValue);
                _avatar.Geometry.rootBone.transform.localPosition = new Vector3(0f, Mathf.Lerp(0f, peakHeight, yValue), 0f);

                // Time starts from _rollTimeOffset and advances by the fixed step, so the roll
                // length depends on fixed steps rather than frames.
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            if (_avatar.IsLocalPlayer)
            {
                // One more fixed step lets the last move land before the ground-hit effect plays
                // at the controller position.
                yield return new WaitForFixedUpdate();
                GameManagers.Fx.Play(
                FxTarget.Everyone,
                (int)(IsUpgraded ? upgradedHitGround : hitGround),
                new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[] { BossController.instance.transform.position }),
                out _);
            }
            // Ends exactly on the target rotation with the bone back on the ground, whatever the
            // last step's eased value was.
            _avatar.Geometry.rootBone.localRotation = targetRot;
            _avatar.Geometry.rootBone.transform.localPosition = Vector3.zero;

            _rollProgress = 0;
            _rolling = false;
            StopAction((int)WeaponAction.SecondaryAttack);
        }
        #endregion
        #region SpecialAttack
        /// <summary>
        /// Waits for the pose reset, then the local copy lets the player aim while a rage counter
        /// runs, dashes for specialTime in fixed steps after the trigger, and undoes every toggle
        /// afterward. Other copies mirror the animation timings, and only the master toggles the
        /// avatar's colliders.
        /// </summary>
        protected override IEnumerator _SpecialAttackRoutine()
        {
            _specialPrimaryTrigger = false;
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);

            float resetPoseTime = ((BossGeometry_Dice)_avatar.Geometry).resetPoseDuration;
            yield return new WaitForSeconds(resetPoseTime + 0.1f);

            if (_avatar.IsLocalPlayer)
            {
                TogglePrimaryTriggerListener(true);
                // The counter's callback calls the controller's SpecialAttackPrimaryTrigger when
                // it expires.
                ToggleRageCounter(true, _config.specialTimer, () => { BossController.instance.SpecialAttackPrimaryTrigger(); });
                float time = 0;
                while (time < specialEnterAnimTime)
                {
                    if (_specialPrimaryTrigger == true)
                    {
                        break;
                    }
                    time += Time.deltaTime;
                    yield return null;
                }

                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
                foreach (GameFx spinFx in specialSpinFx)
                {
                    spinFx.PlayFx(null);
                }
                _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.SpecialAttackStart;
                _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);

                DirectionalBossCursor cursor = (DirectionalBossCursor)BossController.instance.Cursor;
                cursor.snapToAxes = false;
                specialDirection.gameObject.SetActive(true);
                
                while (!_specialPrimaryTrigger)
                {
                    specialDirection.transform.rotation = Quaternion.LookRotation(cursor.ActualDirection);
                    yield return null;
                }
                _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ConsumeRagepoints, id, AvatarItem.EffectParamsEventData.c_Empty);

                // The heading is fixed when the trigger fires; after that it only changes through
                // wall reflections and steering.
                Vector3 direction = cursor.ActualDirection;

                cursor.fadeOutWhenInactive = true;
                specialDirection.gameObject.SetActive(false);

                ToggleRageCounter(false, 0, null);
                TogglePrimaryTriggerListener(false);

                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                BossController.instance.snapControllerGizmo = false;
                _specialCollisionFlag = false;
                specialAttackTrigger.OnCollisionEnterCallback += SpecialCollisionEnter;
                specialAttackTrigger.gameObject.SetActive(true);
                specialAttackTrigger.transform.position = transform.position + _specialAttackTriggerOffset;
                _specialCursorDirectionIsDirty = false;
                cursor.OnActualDirectionUpdated += OnDirectionUpdated;
                // The avatar's own colliders are off during the dash, so the relay's collisions
                // drive the wall bounces.
                _avatar.AvatarState.ToggleColliders(false);

                time = 0;
                float lerpTime = _config.specialTime;
                float velocity = _config.specialVelocity;
                while (time < lerpTime)
                {
                    float xValue = time / lerpTime;

                    if (_specialCollisionFlag)
                    {
                        _specialCollisionFlag = false;
                        if (_specialCollisionData != null)
                        {
                            int fxId;
                            GameManagers.Fx.Play(
                                FxTarget.Everyone,
                                (int)wallHit,
                                new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[] { _specialCollisionData.contacts[0].point }),
                                out fxId);

                            if (rageWallImpactCameraShake != null && GameCamera.instance)
                            {
                                GameCamera.instance.Shake(rageWallImpactCameraShake.GetCurve(CurveType.Shake));
                            }
                            if (rageWallImpactVibration != null && _inputFeedback)
                            {
                                _inputFeedback.PlayVibrationCurve(rageWallImpactVibration.GetCurve(CurveType.Vibration));
                            }
                            // Reflects only when the heading runs into or along the wall (dot with
                            // the normal at most 0.05); a heading already moving away is kept. The
                            // result is flattened to y = 0 and renormalised. Heading (1,0,0) into
                            // a normal of (−1,0,0) has a dot of −1 and reflects to (−1,0,0).
                            if (Vector3.Dot(direction, _specialCollisionData.contacts[0].normal) <= 0.05f)
                            {
                                Vector3 dir = Vector3.Reflect(direction, _specialCollisionData.contacts[0].normal);
                                direction = dir.WithY(0).normalized;
                            }
                            _avatar.Geometry.OnAnimEvHandler(specialWallImpact);
                            _specialCollisionData = null;
                        }
                    }
                    if (_specialCursorDirectionIsDirty)
                    {
                        _specialCursorDirectionIsDirty = false;
                        // Turns only when the cursor has reported a new heading, by specialTurn ×
                        // fixed step of the way; a specialTurn of 5 with a 0.02 step moves 10%
                        // toward it.
                        direction = Vector3.Slerp(direction, _specialCursorDirection, _config.specialTurn * Time.fixedDeltaTime);
                    }
                    specialAttackTriggerRigidbody.MovePosition(BossController.instance.transform.position + _specialAttackTriggerOffset);
                    // Distance per step is the speed curve at the dash's progress times
                    // specialVelocity times the fixed step.
                    BossController.instance.MoveTowards(BossController.instance.transform.position + (direction * (_config.specialVelocityCurve.Evaluate(xValue) * velocity * Time.fixedDeltaTime)));
                    time += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }
                // Teardown mirrors the setup above; the handlers are unsubscribed so neither keeps
                // reacting after the dash.
                cursor.snapToAxes = true;
                cursor.fadeOutWhenInactive = false;
                _avatar.AvatarState.ToggleColliders(true);
                specialAttackTrigger.gameObject.SetActive(false);
                specialAttackTrigger.OnCollisionEnterCallback -= SpecialCollisionEnter;
                cursor.OnActualDirectionUpdated -= OnDirectionUpdated;
                
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                _avatar.Geometry.OnAnimEvHandler(specialLoopEnd);
                _commandIdEventData.commandId = (int)BossWeaponEffect_Dice.UpdateType.SpecialAttackEnd;
                _avatar.TriggerItemEvent((byte)AvatarItem.ItemEvent.ToRemote, id, _commandIdEventData);

                BossController.instance.snapControllerGizmo = true;

                yield return new WaitForSeconds(specialExitAnimTime);
                cursor.Fade(true);
            } else
            {
                // Other copies time the entry and the dash in frames with Time.deltaTime and never
                // move the controller.
                float time = 0;
                while (time < specialEnterAnimTime)
                {
                    if (_specialPrimaryTrigger == true)
                    {
                        break;
                    }
                    time += Time.deltaTime;
                    yield return null;
                }
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
                foreach (GameFx spinFx in specialSpinFx)
                {
                    spinFx.PlayFx(null);
                }
                while (!_specialPrimaryTrigger)
                {
                    yield return null;
                }
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                if (_avatar.AvatarState.isMaster) {
                    _avatar.AvatarState.ToggleColliders(false);
                }

                time = 0;
                while (time < _config.specialTime)
                {
                    time += Time.deltaTime;
                    yield return null;
                }

                if (_avatar.AvatarState.isMaster) {
                    _avatar.AvatarState.ToggleColliders(true);
                }
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                _avatar.Geometry.OnAnimEvHandler(specialLoopEnd);
            }

            // Both paths end the special here, after the exit wait on the local copy.
            StopAction((int)WeaponAction.SpecialAttack);
        }
        #endregion

        /// <summary>
        /// Draws the non-upgraded tongue target circle for each side slot; this needs the config,
        /// the avatar and its geometry to be set.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (_config && _avatar && _avatar.Geometry)
            {
                BossGeometry_Dice diceGeometry = (BossGeometry_Dice)_avatar.Geometry;
                if (diceGeometry)
                {
                    List<BossGeometry_Dice.WeaponSlots> slots = diceGeometry.GetSideWeaponSlots();
                    foreach (BossGeometry_Dice.WeaponSlots w in slots)
                    {
                        Gizmos.DrawWireSphere(transform.position + (w.facePointer.forward * _config.tongueTargetDistance), _config.tongueTargetSpread);
                    }
                }
            }
        }
    }
}
