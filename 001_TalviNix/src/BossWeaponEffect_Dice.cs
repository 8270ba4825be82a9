/*
 * Runs the dice boss's weapon effects from numbered effect commands: EffectCommandHandler
 * dispatches each UpdateType to a roll hit, a tongue launch, the start or end of the special
 * attack, or the upgrade flag. Setup must run first, because it loads _config and wires the
 * reusable roll and special damage triggers that the handlers later arm, move and detach. Tongue
 * bullets and roll projectiles come from object pools and carry a CollisionData subclass in
 * customData, which the hit and end-of-life callbacks cast back to stop the tongue effect, pull a
 * caught hero or play impact effects. _isUpgraded, set by the Upgrade command, switches damage and
 * rage values and adds side projectiles to each roll. GetDistanceToDamage estimates how far a
 * position is from the area each attack hits.
 */
namespace TalviNix {

using System.Collections;
using UnityEngine;

public class BossWeaponEffect_Dice : BossWeaponEffect {

    /// <summary>
    /// Carried in a tongue bullet's damage trigger customData so OnTongueEndOfLife and
    /// OnTongueCollisionHit can find the effect to stop, the point to pull a hero back to, and the
    /// bullet whose Progress sets the pull time.
    /// </summary>
    public class TongueCollisionData: DamageTrigger.CollisionData {
        public int         tongueFxId;
        public Vector3     launchPos;
        public WeaponBulletArea tongueArea;
    }

    /// <summary>
    /// Attached to each roll projectile so OnBulletHit can stop that bullet on walls and play its
    /// impact effect.
    /// </summary>
    class ProjectileCollisionData: DamageTrigger.CollisionData {
        public WeaponBulletArea bulletArea;
        public int      hitFx;
    }

    [Header("Roll")]
    public DamageArea   rollDmgTrigger;
    /// <summary>
    /// Scales the horizontal boss-to-hit offset in _RollRoutine; at the default the trigger moves
    /// from the hit point back toward the boss by three times their horizontal distance.
    /// </summary>
    public float        rollDmgTriggerOffset     = -3.0f;
    /// <summary>
    /// Seconds the roll trigger stays active per RollHit before _RollRoutine disables it.
    /// </summary>
    public float        rollDmgTriggerDuration   =  0.2f;

    [Header("Projectiles")]
    public ObjectPool   projectilesPool;
    public GameFxAssetReference projectile;
    public GameFxAssetReference projectileHit;

    [Header("Tongue Attack")]
    public ObjectPool   tongueAttackBullets;

    [Header("Special Attack")]
    public DamageTrigger    specialDmgTrigger;
    public Rigidbody        specialDmgRigidbody;

    private Coroutine               _specialDmgRoutine;
    /// <summary>
    /// Kept so a new RollHit can cancel an unfinished roll routine and restore the trigger's parent
    /// itself.
    /// </summary>
    private Coroutine               _rollTriggerRoutine;

    /// <summary>
    /// Parent the roll trigger returns to after being detached into world space for a hit.
    /// </summary>
    private Transform               _rollTriggerParent;

    private BossWeaponParams_Dice   _config;
    /// <summary>
    /// Index returned by the parameters lookup; sent to the target telegraph effect in the x of its
    /// third vector.
    /// </summary>
    private int                     _paramsIdx;

    private Transform               _transform;
    /// <summary>
    /// Scratch vector holding the secondary-attack impact centre computed in GetDistanceToDamage.
    /// </summary>
    private Vector3                 _delta                  = Vector3.zero;

    /// <summary>
    /// The larger of the roll trigger collider's x and z bounds extents; used as the roll hit
    /// radius by GetDistanceToDamage.
    /// </summary>
    private float                   _secondaryAttackRadius;

    /// <summary>
    /// One flag per side of the boss (0 = -x, 1 = +x, 2 = -z, 3 = +z) so each tongue attack sends
    /// at most one ground telegraph per side; cleared by TongueAttackStart.
    /// </summary>
    private bool[]                  _telegraphSide          = new bool[4];
    private bool                    _spawningTongues        = false;

    private bool                    _isUpgraded             = false;

    /// <summary>
    /// Command ids read from eventData.commandId; members take 0 to 7 in declaration order, so
    /// reordering changes which command each id triggers.
    /// </summary>
    public enum UpdateType {
        RollHit,
        TongueAttackStart,
        PrimaryAttackStart,
        PrimaryAttackEnd,
        LaunchTongue,
        SpecialAttackStart,
        SpecialAttackEnd,
        Upgrade,
    }

    /// <summary>
    /// Slots of the tongue telegraph sent as effect event 100: one id, then position and yaw.
    /// </summary>
    enum telegramFx { SIZE = 1 }
    /// <summary>
    /// param and posX both equal 0 because they index different arrays (ids and data); SIZE is 4,
    /// the float count of the telegraph event.
    /// </summary>
    enum telegraphParams { param = 0, posX = 0, posY, posZ, dir, SIZE }

    /// <summary>
    /// Must run before any command: loads _config by paramsKey and prepares both damage triggers
    /// inactive, owned by this avatar and its team.
    /// </summary>
    public override void Setup(AvatarState owner, int itemId, string paramsKey) {
        base.Setup(owner, itemId, paramsKey);
        _config = MatchMode.Parameters.GetBossWeapon(paramsKey, out _paramsIdx) as BossWeaponParams_Dice;

        Vector3 extents = rollDmgTrigger.GetComponent<Collider>().bounds.extents;
        // Example: extents (1.5, 1, 2) give a radius of 2; the y extent is ignored.
        _secondaryAttackRadius = Mathf.Max(extents.x, extents.z);

        rollDmgTrigger.Owner                                        = owner.Id;
        rollDmgTrigger.TeamId                                       = _ownerState.player.character.RoomPlayer.TeamId;
        rollDmgTrigger.OwnerAvatarState                             = _ownerState;

        rollDmgTrigger.gameObject.SetActive(false);
        rollDmgTrigger.enabled                                      = true;

        rollDmgTrigger.priority                                     = DamagePriority.High;
        rollDmgTrigger.damageType                                   = DamageType.SecondaryAttack;

        // Both handlers stay subscribed for the component's life; OnMeleeDamage shows damage
        // numbers to the controlling player.
        rollDmgTrigger.DamageEvent                                 += OnDamageEvent;
        rollDmgTrigger.DamageEvent                                 += OnMeleeDamage;

        _rollTriggerParent                                          = rollDmgTrigger.transform.parent;

        specialDmgTrigger.Owner                                     = owner.Id;
        specialDmgTrigger.TeamId                                    = _ownerState.player.character.RoomPlayer.TeamId;
        specialDmgTrigger.OwnerAvatarState                          = _ownerState;

        specialDmgTrigger.gameObject.SetActive(false);
        specialDmgTrigger.damageType                                = DamageType.RageAttack;
        specialDmgTrigger.damage                                    = (int)_config.specialDamage;
        // Special contact deals fixed config damage and builds no rage.
        specialDmgTrigger.rage                                      = 0;
        specialDmgTrigger.DamageEvent                              += OnMeleeDamage;

        _transform                                                  = transform;
        _spawningTongues                                            = false;
    }

    public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData) {
        base.EffectCommandHandler(eventData);

        int paramIdx = 0;

        switch ((UpdateType)eventData.commandId) {
        case UpdateType.RollHit: {
            _attackEventData.type   = DamageType.SecondaryAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

            // Payload: data holds the hit position then the direction, ids[0] the damage type this
            // hit should deal.
            float[] fParams = (eventData as AvatarItem.EffectParamsEventData).data;
            Vector3 pos = new Vector3(fParams[paramIdx++], fParams[paramIdx++], fParams[paramIdx++]);
            Vector3 dir = new Vector3(fParams[paramIdx++], fParams[paramIdx++], fParams[paramIdx++]);
            DamageType dmgType = (DamageType)(eventData as AvatarItem.EffectParamsEventData).ids[0];

            float damage;
            float rage;
            DamagePriority dmgPriority = DamagePriority.Medium;
            // Only SecondaryAttack and RageAttack deal damage; any other type arms the trigger
            // with 0 damage and 0 rage at Medium priority.
            switch (dmgType) {
            case DamageType.SecondaryAttack:
                damage = _isUpgraded ? _config.upgradedMeleeDamage : _config.meleeDamage;
                rage = _isUpgraded ? _config.upgradedMeleeRage : _config.meleeRage;
                break;

            case DamageType.RageAttack:
                damage = _config.specialDamage;
                rage = 0.0f;
                dmgPriority = DamagePriority.High;
                break;

            default:
                damage = 0.0f;
                rage = 0.0f;
                break;
            }

            // A restarted roll cancels the previous routine before it could reparent the trigger,
            // so the parent is restored here before the new routine detaches it again.
            if(_rollTriggerRoutine != null) {
                StopCoroutine(_rollTriggerRoutine);
                rollDmgTrigger.transform.SetParent(_rollTriggerParent);
            }
            _rollTriggerRoutine = StartCoroutine(_RollRoutine(pos, rollDmgTriggerDuration, damage, rage, dmgType, dmgPriority));

            // Upgraded rolls also fire two projectiles backwards along -dir, turned by
            // +rollProjectilesAngle and -rollProjectilesAngle about the vertical axis; with 30
            // degrees they fan 60 degrees apart.
            if(_isUpgraded) {
                RangedAttackBullet(pos, Quaternion.Euler(0.0f, _config.rollProjectilesAngle, 0.0f) * -dir * _config.rollProjectileVelocity, (int)projectile, (int)projectileHit);
                RangedAttackBullet(pos, Quaternion.Euler(0.0f, -_config.rollProjectilesAngle, 0.0f) * -dir * _config.rollProjectileVelocity, (int)projectile, (int)projectileHit);
            }
        } break;

        case UpdateType.TongueAttackStart: {
            _attackEventData.type   = DamageType.PrimaryAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
            // A new tongue attack allows one telegraph per side again.
            _telegraphSide[0] = _telegraphSide[1] = _telegraphSide[2] = _telegraphSide[3] = false;
        } break;

        case UpdateType.LaunchTongue: {
            // Payload: floats 0-2 are the launch position and 3-5 the tongue target; ids give the
            // two telegraph effects and the hit effect, and an id of 0 skips that effect.
            float[] fParams = (eventData as AvatarItem.EffectParamsEventData).data;
            ushort[] sParams = (eventData as AvatarItem.EffectParamsEventData).ids;
            int targetTelegraphFxId = sParams[(int)EventData_LaunchProjectile.IDIndex.Id];
            int hitTelegraphFxId = sParams[(int)EventData_LaunchProjectile.IDIndex.SpawnFxId];
            int hitFxId = sParams[(int)EventData_LaunchProjectile.IDIndex.EffectId];

            Vector3 pos = new Vector3(fParams[0], fParams[1], fParams[2]);
            Vector3 dir = new Vector3(fParams[3], fParams[4], fParams[5]);

            int playingFxId = GameFxManager.UniqueFxId;
            if (hitTelegraphFxId != 0) {
                GameManagers.Fx.Play(FxTarget.Everyone, playingFxId, hitTelegraphFxId, new GameFxManager.PlayFxData(AvatarState.Id, new Vector3[] { pos }));
            }

            // A fresh id is taken even when the target effect is skipped; this second id is the
            // one stored as tongueFxId and later stopped by the hit and end-of-life callbacks.
            playingFxId = GameFxManager.UniqueFxId;
            if (targetTelegraphFxId != 0) {
                GameManagers.Fx.Play(FxTarget.Everyone, playingFxId, targetTelegraphFxId, new GameFxManager.PlayFxData(AvatarState.Id, new Vector3[] { pos, dir, new Vector3(_paramsIdx, 0, 0) }));
            }


            WeaponBulletArea bullet = tongueAttackBullets.Get<WeaponBulletArea>();
            bullet.GetComponent<CapsuleCollider>().radius = _config.tongueAreaRadius;
            // The tongue ends at its first receiver.
            bullet.stopOnFirstHit = true;
            
            bullet.DamageTrigger.damageType = DamageType.PrimaryAttack;
            bullet.DamageTrigger.priority = DamagePriority.High;
            bullet.DamageTrigger.damage = _isUpgraded ? (int)_config.upgradedTongueDamage : (int)_config.tongueDamage;
            bullet.DamageTrigger.rage = _isUpgraded ? (int)_config.upgradedTongueRage : (int)_config.tongueRage;
            bullet.DamageTrigger.DamageEvent += OnDamageEvent;
            TongueCollisionData collisionData = new TongueCollisionData();
            collisionData.tongueFxId = playingFxId;
            collisionData.launchPos = pos;
            collisionData.tongueArea = bullet;
            bullet.DamageTrigger.customData = collisionData;

            bullet.maxAlivetime = _config.tongueStretchTime;
            // Removing before adding keeps a single end-of-life subscription when the pool hands
            // back a bullet used before.
            bullet.endOfLifeCallback -= OnTongueEndOfLife;
            bullet.endOfLifeCallback += OnTongueEndOfLife;
            bullet.Play(_ownerState.player, pos, dir, _config.tongueStretchTime, _config.tongueAttackCurve, OnTongueCollisionHit,
                ttlFx: 0, hitFx: hitFxId);

            // dir is used as a point here: the launch-to-target offset picks the dominant
            // horizontal axis and its sign. Example: pos (0,0,0), dir (5,0,2) gives |5| > |2|,
            // sign +1, sideIdx round(1) = 1 and playerSide +x; a target at (0,0,-4) gives sideIdx
            // 2 + round(0) = 2. A zero offset counts as +z (side 3) since Mathf.Sign(0) is 1.
            float dirX = dir.x - pos.x;
            float dirZ = dir.z - pos.z;
            Vector3 playerSide = Vector3.zero;
            int sideIdx = 0;
            if (Mathf.Abs(dirX) > Mathf.Abs(dirZ)) {
                float xSign = Mathf.Sign(dirX);
                playerSide = xSign * Vector3.right;
                sideIdx = Mathf.RoundToInt((1 + xSign) / 2);
            } else {
                float zSign = Mathf.Sign(dirZ);
                playerSide = zSign * Vector3.forward;
                sideIdx = 2 + Mathf.RoundToInt((1 + zSign) / 2);
            }
            if(!_telegraphSide[sideIdx]) {
                _telegraphSide[sideIdx] = true;

                // The telegraph is placed on that side of the boss at the tongue reach, at the
                // boss's height, with 0 in its dir slot.
                float tongueLaunchDistance = _isUpgraded ? _config.upgradedTongueTargetDistance : _config.tongueTargetDistance;
                AvatarItemEffect.EventData telegraphEventData = new AvatarItemEffect.EventData((int)telegramFx.SIZE, (int)telegraphParams.SIZE);
                telegraphEventData.ids[(int)telegraphParams.param] = 0;
                telegraphEventData.data[(int)telegraphParams.posX] = transform.position.x + playerSide.x * tongueLaunchDistance;
                telegraphEventData.data[(int)telegraphParams.posY] = transform.position.y;
                telegraphEventData.data[(int)telegraphParams.posZ] = transform.position.z + playerSide.z * tongueLaunchDistance;
                telegraphEventData.data[(int)telegraphParams.dir] = 0;
                SendEffectEvent(c_ItemEffectEvent_DamageTelegraph, telegraphEventData);
            }
        } break;

        case UpdateType.PrimaryAttackStart: {
            _spawningTongues = true;
        } break;

        case UpdateType.PrimaryAttackEnd: {
            _spawningTongues = false;
        } break;

        case UpdateType.SpecialAttackStart: {
            GameManagers.Events.Trigger("RageAbilityStart", _actionData);
            _attackEventData.type   = DamageType.RageAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
            // Detached so it follows the boss only through SpecialDmgRoutine's rigidbody moves,
            // not through the transform hierarchy.
            specialDmgTrigger.gameObject.SetActive(true);
            specialDmgTrigger.transform.SetParent(null);
            _specialDmgRoutine  = StartCoroutine(SpecialDmgRoutine());
        } break;
        
        case UpdateType.SpecialAttackEnd: {
            if(_specialDmgRoutine != null) {
                StopCoroutine(_specialDmgRoutine);
            }
            GameManagers.Events.Trigger("RageAbilityEnd", _actionData);
            // Re-parented under this component's transform.
            specialDmgTrigger.gameObject.SetActive(false);
            specialDmgTrigger.transform.SetParent(_transform);
        } break;

        case UpdateType.Upgrade: {
            _isUpgraded = true;
        } break;
        }
    }

    /// <summary>
    /// Moves the detached trigger's rigidbody onto the boss once per physics step until
    /// SpecialAttackEnd stops the routine, so the move happens through the physics body rather than
    /// the transform.
    /// </summary>
    private IEnumerator SpecialDmgRoutine() {
        while(true) {
            specialDmgRigidbody.MovePosition(_transform.position);
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Fires one pooled roll projectile with config lifetime, damage and rage; startPos and
    /// velocity come from the RollHit branch.
    /// </summary>
    private void RangedAttackBullet(Vector3 startPos, Vector3 velocity, int fx, int hitFx) {
        float aliveTime = _config.rollProjectileAliveTime;
        float damage = _config.rollProjectileDamage;
        float rage = _config.rollProjectileRage;

        WeaponBulletArea bullet = projectilesPool.Get<WeaponBulletArea>();
        bullet.maxAlivetime = aliveTime;
        // Receivers do not stop it; it passes through them and OnBulletHit stops it on environment
        // or hard walls.
        bullet.stopOnFirstHit = false;

        ProjectileCollisionData collisionData = new ProjectileCollisionData();
        collisionData.hitFx = hitFx;
        collisionData.bulletArea = bullet;
        bullet.DamageTrigger.damage = (int)damage;
        bullet.DamageTrigger.rage = (int)rage;
        bullet.DamageTrigger.damageType = DamageType.PrimaryAttack;
        bullet.DamageTrigger.customData = collisionData;
        bullet.DamageTrigger.DamageEvent += OnDamageEvent;

        CapsuleCollider c = bullet.GetComponent<CapsuleCollider>();
        // The radius is set only when the pooled object has a capsule collider.
        if(c) {
            c.radius = _config.rollProjectileRadius;
        }

        bullet.Play(_ownerState.player, startPos, velocity, OnBulletHit, fx: fx, hitFx: hitFx);
    }

    /// <summary>
    /// Plays the impact effect at the collision point for every hit, with the invalid id so it is
    /// not tracked for stopping.
    /// </summary>
    private void OnBulletHit(DamageTrigger.CollisionData data) {
        ProjectileCollisionData d = (data as ProjectileCollisionData);
        if (data.collider.gameObject.layer == PhysicsUtils.c_layer_Environment || data.collider.gameObject.layer == PhysicsUtils.c_layer_HardWalls) {
            d.bulletArea.Stop();
        }

        GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, d.hitFx, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[] { d.collisionPoint }));
    }

    /// <summary>
    /// A tongue that ends without hitting anything retracts its effect over tongueRetreatTime,
    /// passed in the x of the stop data.
    /// </summary>
    private void OnTongueEndOfLife(WeaponBulletArea bulletArea) {
        if (bulletArea.HitCount == 0) {
            TongueCollisionData collisionData = (TongueCollisionData)bulletArea.DamageTrigger.customData;
            GameManagers.Fx.Stop(FxTarget.Everyone, collisionData.tongueFxId, new GameFxManager.StopFxData(new Vector3[] { new Vector3(_config.tongueRetreatTime, 0, 0) }));
        }
    }

    /// <summary>
    /// Pulls a caught hero back to the launch point, with travel time scaled by how far the tongue
    /// had stretched: Progress 0.5 with tongueCatchRetreatTime 1.2 moves the hero over 0.6 s, while
    /// the effect retracts over the full catch time. Any other receiver, or one without a
    /// HeroAvatarState, gets the normal retreat.
    /// </summary>
    private void OnTongueCollisionHit(DamageTrigger.CollisionData hitData) {
        TongueCollisionData tongueCollisionData = hitData as TongueCollisionData;
        bool tongueCaughtPlayer = false;
        if (hitData.receiver && ((hitData.receiver.OwnerId != EntityId.Invalid))) {
            GameObject playerObj = hitData.receiver.OwnerId.GameObject;
            if (playerObj) {
                HeroAvatarState playerAvatarState = playerObj.GetComponent<HeroAvatarState>();
                if (playerAvatarState) {
                    float travelDuration = tongueCollisionData.tongueArea.Progress * _config.tongueCatchRetreatTime;
                    playerAvatarState.Translate(tongueCollisionData.launchPos, travelDuration);
                    tongueCaughtPlayer = true;
                    GameManagers.Fx.Stop(FxTarget.Everyone, tongueCollisionData.tongueFxId, new GameFxManager.StopFxData(new Vector3[] { new Vector3(_config.tongueCatchRetreatTime, 0, 0) }));
                }
            }
        }
        if (!tongueCaughtPlayer) {
            GameManagers.Fx.Stop(FxTarget.Everyone, tongueCollisionData.tongueFxId, new GameFxManager.StopFxData(new Vector3[] { new Vector3(_config.tongueRetreatTime, 0, 0) }));
        }
    }

    /// <summary>
    /// Always returns false. For a non-bot owner, shows damage numbers on the controlling player
    /// for receivers that have an owner and took positive damage; the number shown is the trigger's
    /// configured damage, not damageDealt.
    /// </summary>
    public bool OnMeleeDamage(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt) {
        if(_ownerState.player.character.RoomPlayer.IsBot()) return false;

        if ((damageReceiver.OwnerId != EntityId.Invalid) && (damageDealt > 0.0f)) {
            GameFxManager.PlayFxData playFxExtraData = new GameFxManager.PlayFxData(_ownerState.Id, null, null, new GameFxManager.DamageFxData(), -1);
            playFxExtraData.dmgData.dmgType = (int)damageTrigger.damageType;
            playFxExtraData.dmgData.damage = damageTrigger.damage;

            playFxExtraData.targetId = (int)damageReceiver.OwnerId.Value;

            int playingFxId;
            GameManagers.Fx.PlayOnController(_ownerState, (int)GameManagers.Fx.damageNumbers, playFxExtraData, out playingFxId);
        }
        return false;
    }

    /// <summary>
    /// Arms the roll trigger with this hit's values, places it in world space, keeps it active for
    /// duration seconds, then reattaches and hides it.
    /// </summary>
    private IEnumerator _RollRoutine(Vector3 pos, float duration, float damage, float rage, DamageType dmgType, DamagePriority dmgPriority) {

        rollDmgTrigger.gameObject.SetActive(true);
        rollDmgTrigger.throwHeroes                                  = _config.meleeMegaDamage;
        rollDmgTrigger.damage                                       = (int)damage;
        rollDmgTrigger.rage                                         = (int)rage;
        rollDmgTrigger.damageType                                   = dmgType;
        rollDmgTrigger.priority                                      = dmgPriority;

        rollDmgTrigger.transform.SetParent(null);
        // The offset is horizontal only and pos.y stays. Example with the default -3: boss at
        // (0,0,0), pos (2,1,0) gives (2,1,0) + (2,0,0) * -3 = (-4,1,0).
        rollDmgTrigger.transform.position = pos + (pos.WithY(0) - transform.position.WithY(0)) * rollDmgTriggerOffset;

        yield return new WaitForSeconds(duration);

        rollDmgTrigger.transform.SetParent(_rollTriggerParent);
        rollDmgTrigger.gameObject.SetActive(false);
    }

    /// <summary>
    /// Estimates the distance from pos to where an attack of the given type would hit; 0 means
    /// inside, float.MaxValue means this weapon has no such attack.
    /// </summary>
    public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType) {
        switch (damageType) {
        case DamageType.PrimaryAttack: {
            // Beyond the base tongue reach this boss distance is returned as is; the upgraded
            // reach is not used here.
            float bossDistSq = VectorMath.V3DeltaMagnitude(pos, _transform.position);
            if (bossDistSq > _config.tongueTargetDistance) {
                return bossDistSq;
            }

            // Within reach, pos counts as hit when it is closer than _secondaryAttackRadius to the
            // ray from the boss along world forward or world right; otherwise the nearer of the
            // two distances is returned.
            float distToVertLineSq = VectorMath.V3DistanceToRay(_transform.position, Vector3.forward, pos);
            if (distToVertLineSq < _secondaryAttackRadius) {
                return 0;
            }

            float distToHorizontalLineSq = VectorMath.V3DistanceToRay(_transform.position, Vector3.right, pos);
            if (distToHorizontalLineSq < _secondaryAttackRadius) {
                return 0;
            }

            return Mathf.Min(distToHorizontalLineSq, distToVertLineSq);
        }

        case DamageType.SecondaryAttack: {
            // The roll lands on the side of the boss facing targetPos along its dominant
            // horizontal axis.
            Vector3 bossToTarget;
            VectorMath.V3Sub(targetPos, _transform.position, out bossToTarget);
            float deltaX = 0.0f;
            float deltaZ = 0.0f;
            if (Mathf.Abs(bossToTarget.x) > Mathf.Abs(bossToTarget.z)) {
                deltaX = Mathf.Sign(bossToTarget.x);
            }
            else {
                deltaZ = Mathf.Sign(bossToTarget.z);
            }
            // The impact centre sits 1.4 radii from the boss: with radius 2 and a target due east,
            // the centre is 2.8 east of the boss, and a pos 5 east of the boss at height 0 returns
            // 5 - 2.8 - 2 = 0.2.
            _delta.x = _transform.position.x + deltaX * 1.4f* _secondaryAttackRadius;
            _delta.z = _transform.position.z + deltaZ * 1.4f * _secondaryAttackRadius;
            _delta.y = 0.0f;

            float targetDistanceToImpact = VectorMath.V3DeltaMagnitude(_delta, pos) - _secondaryAttackRadius;
            return Mathf.Max(0.0f, targetDistanceToImpact);
        }

        default:
            return float.MaxValue;
        }
    }
}

} // TalviNix
