/*
 * Drives the fortress boss's weapon actions and forwards them as command ids to
 * BossWeaponEffect_Fortress through TriggerItemEvent, with most sends limited to the local
 * player's avatar. The attack routines time the ranged attack, lay obstacles along the target's
 * path during the secondary attack, and hold the special attack until its primary trigger arrives
 * from input or the rage timer. Effect events coming back become animation events on the avatar,
 * and _TrackTarget keeps the boss looking at the target while the special attack lasts.
 */
namespace TalviNix {

using System.Collections;

using UnityEngine;

public class BossWeapon_Fortress : BossWeapon {

    /// <summary>
    /// Indexes into rageFx; SIZE (2) is how many entries StopAction checks, so rageFx needs at
    /// least two.
    /// </summary>
    private enum RageFx { Left, Right, SIZE }
    private enum _Param { PosX, PosY, PosZ }
    private enum _RageProjectileParams { ProjectileId }

    [Header("Ranged attack")]
    public float        attackCycleTime         = 1.0f;

    [Header("Rage attack")]
    public GameFx[]     rageFx;

    private BossWeaponParams_Fortress   _fortressWeaponParams;

    private Coroutine                   _trackTargetRoutine;

    /// <summary>
    /// Position of the last obstacle laid, from which the next gap is filled; first set when a
    /// chain starts.
    /// </summary>
    private Vector3                     _lastObstaclePos        = new Vector3(0, -100, 0);
    /// <summary>
    /// True when the next secondary-attack tick starts a new obstacle chain instead of extending
    /// the last one.
    /// </summary>
    private bool                        _initSecondaryAttack    = true;

    /// <summary>
    /// Reused for every SpawnObstacle command; its three floats are rewritten before each send.
    /// </summary>
    private AvatarItem.EffectParamsEventData _positionEventData = new AvatarItem.EffectParamsEventData(0, 3);

    public override float PrimaryAttackTime     { get { return _GetPrimaryAttackTime(attackCycleTime); } }
    public override float SecondaryAttackTime   { get { return -2; } }

    public override bool IsUpgraded {
        get {
            return base.IsUpgraded;
        }
        // Turning the upgrade on also tells the effect to upgrade minions; turning it off sends
        // nothing.
        set {
            base.IsUpgraded = value;
            if (value == true) {
                _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.UpgradeMinions;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
        }
    }

    public override void Setup(Avatar avatar) {
        base.Setup(avatar);
        _fortressWeaponParams = MatchMode.Parameters.GetBossWeapon(parameters.name) as BossWeaponParams_Fortress;
    }

    public override void PlayAction(int actionId) {
        base.PlayAction(actionId);

        WeaponAction action = (WeaponAction)actionId;
        switch (action) {
        case WeaponAction.SpecialAttack: {
            // Only the local player toggles its colliders and sends the start command; the
            // target-tracking routine runs on every client and is restarted rather than doubled.
            if (_avatar.IsLocalPlayer) {
                _avatar.AvatarState.ToggleColliders(false);
                _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.StartSpecialAttack;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
            if (_trackTargetRoutine != null) {
                StopCoroutine(_trackTargetRoutine);
            }
            _trackTargetRoutine = StartCoroutine(_TrackTarget());
        } break;

        case WeaponAction.SpecialAttackPrimaryTrigger: {
            // Releases the wait in _SpecialAttackRoutine.
            _specialPrimaryTrigger = true;
        } break;
        }

    }

    public override void StopAction(int actionId) {
        // Actions that are not playing are ignored, including the base stop.
        if (!IsActionPlaying(actionId)) return;

        WeaponAction action = (WeaponAction)actionId;
        switch (action) {
        case WeaponAction.Attack : {
            if (_avatar.IsLocalPlayer) {
                _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.EndRangedAttack;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
            
        } break;

        case WeaponAction.SpecialAttack: {
            if (_avatar.IsLocalPlayer) {
                _avatar.AvatarState.ToggleColliders(true);
                _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.EndSpecialAttack;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
            if (_trackTargetRoutine != null) {
                StopCoroutine(_trackTargetRoutine);
            }


            // Stops each active rage effect and, when a boss avatar exists, tells its geometry to
            // stop tracking that effect.
            for (int i = 0 ; i < (int)RageFx.SIZE ; ++i) {
                if (rageFx[i].gameObject.activeInHierarchy) {
                    rageFx[i].StopFx();
                    if (BossAvatar.instance) {
                        (BossAvatar.instance.Geometry as BossGeometry_Fortress).TrackRageFx(i, false, null);
                    }
                }
            }
        } break;
        }
        base.StopAction(actionId);
    }

    public override void AbortAction(int actionId) {
        base.AbortAction(actionId);
        // The obstacle chain is reset only if the secondary attack still counts as playing after
        // the base abort.
        if (!IsActionPlaying(actionId)) return;

        switch (actionId) {
        case (int)WeaponAction.SecondaryAttack : {
            _initSecondaryAttack = true;
        } break;
        }
    }

    /// <summary>
    /// Sends StartRangedAttack, waits the primary attack time counted in frame time, then stops the
    /// attack, which sends EndRangedAttack.
    /// </summary>
    protected override IEnumerator _AttackRoutine() {

        if (_avatar.IsLocalPlayer) {
            _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.StartRangedAttack;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }

        float time = 0.0f;
        float attkTime = _GetPrimaryAttackTime(attackCycleTime);
        while (time < attkTime) {
            time += Time.deltaTime;
            yield return null;
        }

        StopAction((int)WeaponAction.Attack);
    }

    /// <summary>
    /// One tick per run: places obstacles between the last obstacle and the current target, then
    /// stops the action. On other clients it stops at once without placing anything.
    /// </summary>
    protected override IEnumerator _SecondaryAttackRoutine() {
        if (_avatar.IsLocalPlayer) {

            if (_initSecondaryAttack) {
                _initSecondaryAttack = false;
                // Obstacles closer to the boss than obstacleMinDistFromBoss plus one radius are
                // skipped, but the chain still advances to the target.
                if ((_targetPos - _avatar.transform.position).magnitude > _fortressWeaponParams.obstacleMinDistFromBoss + _fortressWeaponParams.obstacleRadius) {
                    _positionEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.SpawnObstacle;
                    _positionEventData.data[(int)_Param.PosX] = _targetPos.x;
                    _positionEventData.data[(int)_Param.PosY] = _targetPos.y;
                    _positionEventData.data[(int)_Param.PosZ] = _targetPos.z;
                    _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _positionEventData);
                }
                _lastObstaclePos = _targetPos;
            }
            else {
                Vector3 obstacleLastToTarget = _targetPos - _lastObstaclePos;
                float distanceObstacles = obstacleLastToTarget.magnitude;
                // Obstacles are spaced one diameter apart. Example: radius 1 and a gap of 7 place
                // obstacles at 2, 4 and 6 along the line; the loop ends at 8 and the remaining 1
                // carries into the next tick because _lastObstaclePos moves to the last placed
                // point.
                float obstacleRadius = 2.0f * _fortressWeaponParams.obstacleRadius;

                // A gap of one diameter or less places nothing and keeps the old last position.
                if (distanceObstacles > obstacleRadius) {
                    Vector3 obstacleInterDir = obstacleLastToTarget / distanceObstacles;
                    Vector3 obstacleLastPos = _lastObstaclePos;
                    float distanceSoFar = obstacleRadius;

                    while (distanceSoFar < distanceObstacles) {
                        Vector3 newPos = obstacleLastPos + obstacleInterDir * distanceSoFar;
                        distanceSoFar += obstacleRadius;

                        if ((newPos - _avatar.transform.position).magnitude > _fortressWeaponParams.obstacleMinDistFromBoss + _fortressWeaponParams.obstacleRadius) {
                            _positionEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.SpawnObstacle;
                            _positionEventData.data[(int)_Param.PosX] = newPos.x;
                            _positionEventData.data[(int)_Param.PosY] = newPos.y;
                            _positionEventData.data[(int)_Param.PosZ] = newPos.z;
                            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _positionEventData);
                        }
                        _lastObstaclePos = newPos;
                    }
                }
            }
            yield return null;
        }
        StopAction((int)WeaponAction.SecondaryAttack);
    }

    public override void ItemEffectEventHandler(int effectEvent, IEventData data) {
        base.ItemEffectEventHandler(effectEvent, data);

        // Only AvatarItemEffect.EventData payloads are handled.
        AvatarItemEffect.EventData eventData = data as AvatarItemEffect.EventData;
        if (eventData == null) {
            return;
        }

        switch (effectEvent) {
        case BossWeaponEffect_Fortress.c_ItemEffectEvent_Spawn: {
            int projectileId = eventData.ids[(int)_RageProjectileParams.ProjectileId];
            _avatar.TriggerAnimationEvent(BossGeometry_Fortress.c_AnimationEvent_SpawnMinion, new IntEventData(projectileId));
        } break;
        // The left attack event plays both the right and the left attack animations, in that
        // order.
        case BossWeaponEffect_Fortress.c_ItemEffectEvent_AttackLeft: {
            _avatar.TriggerAnimationEvent(BossGeometry_Fortress.c_AnimationEvent_AttackRight, null);
            _avatar.TriggerAnimationEvent(BossGeometry_Fortress.c_AnimationEvent_AttackLeft, null);
        } break;
        }
    }

    /// <summary>
    /// Starts the special animation loop, ends any ranged attack and waits for the primary trigger.
    /// The local player arms both the trigger listener and a rage counter whose expiry fires the
    /// trigger itself, so the wait ends either way. Then rage points are consumed, the hit command
    /// is sent, and the action stops rageProjectileTime plus 0.1 s after the trigger animation.
    /// </summary>
    protected override IEnumerator _SpecialAttackRoutine() {
        _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);

        StopAction((int)WeaponAction.Attack);

        // Cleared before waiting so a trigger left from an earlier special attack does not end
        // this one at once.
        _specialPrimaryTrigger = false;
        _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
        if (_avatar.IsLocalPlayer) {
            TogglePrimaryTriggerListener(true);
            ToggleRageCounter(true, _fortressWeaponParams.rageTimer, () => { BossController.instance.SpecialAttackPrimaryTrigger(); });
        }

        while (!_specialPrimaryTrigger) {
            yield return null;
        }

        // Sent on every client, unlike the hit command below.
        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.ConsumeRagepoints, id, AvatarItem.EffectParamsEventData.c_Empty);
        if (_avatar.IsLocalPlayer) {
            _commandIdEventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.SpecialAttackHit;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

            TogglePrimaryTriggerListener(false);
            ToggleRageCounter(false, 0, null);
        }

        _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

        yield return new WaitForSeconds(_fortressWeaponParams.rageProjectileTime + 0.1f);

        StopAction((int)WeaponAction.SpecialAttack);
    }

    /// <summary>
    /// Each frame while _specialAttacking is set, sends the normalized boss-to-target vector,
    /// vertical part included, as the look direction; one event object is reused.
    /// </summary>
    private IEnumerator _TrackTarget() {
        Vector3EventData lookEventData = new Vector3EventData(Vector3.zero);
        while (_specialAttacking) {
            Vector3 playerVec;
            VectorMath.V3Sub(_targetPos, _transform.position, out playerVec);
            lookEventData.value = playerVec.normalized;
            _avatar.TriggerAnimationEvent(BossGeometry_Fortress.c_AnimationEvent_LookAtTarget, lookEventData);
            yield return null;
        }
    }
}

} // TalviNix
