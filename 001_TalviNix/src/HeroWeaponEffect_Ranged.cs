/*
 * Launches projectiles for ranged hero weapons from command events and tracks rage attacks until
 * their projectiles are gone. Setup loads the parameter set named by the key. The command handler
 * then turns launch commands into pooled projectiles: it fills each damage trigger, computes a
 * straight or ballistic path and raises AttackAttempt. Rage projectiles are kept in a list with
 * their target points; each one's end-of-life callback removes it, and a coroutine raises
 * RageAbilityEnd once the list is empty. The stored targets also feed the distance estimate for
 * rage damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static TalviNix.Events;

namespace TalviNix
{
    public class HeroWeaponEffect_Ranged : HeroWeaponEffect
    {
        /// <summary>
        /// Values double as command ids through a ushort cast, so their order fixes the ids 0, 1
        /// and 2 that subclasses match against.
        /// </summary>
        public enum Events
        {
            LaunchProjectile,
            SpecialAttackStart,
            SpecialAttackEnd
        }

        /// <summary>
        /// Sent through SendEffectEvent when a projectile or area actually connects.
        /// </summary>
        protected const ushort c_msgHasTargeted = 50;

        /// <summary>
        /// Pools supply one object per shot: primary for basic shots, heavy for heavy shots,
        /// special-slow for level 1 rage, special for level 2 rage, and the flak pool for level 2
        /// impact areas.
        /// </summary>
        [Header("Projectiles")]
        public ObjectPool primaryProjectilePool;
        public ObjectPool heavyProjectilePool;
        public ObjectPool specialProjectilePool;
        public ObjectPool specialSlowProjectilePool;
        public ObjectPool posionFlakPool;
        public GameFxAssetReference poisonTelegraph;
        /// <summary>
        /// Same object as _parameters seen as ranged config; it is null when the loaded set is not
        /// a ranged one.
        /// </summary>
        protected HeroWeaponParams_Ranged _config;
        /// <summary>
        /// True between SpecialAttackStart and SpecialAttackEnd; it gates only the rage branch of
        /// GetDistanceToDamage.
        /// </summary>
        protected bool _specialAttacking = false;
        /// <summary>
        /// Only one end routine is kept; every restart stops the previous one first.
        /// </summary>
        private Coroutine _rageEndRoutine;
        /// <summary>
        /// Rage level of the last launch command, kept for the end event and the distance estimate.
        /// </summary>
        private HeroRageLevel _heroRageLevel;

        /// <summary>
        /// Rage projectiles still in flight; entries leave only through _SpecialEndOfLife.
        /// </summary>
        protected List<Projectile> _specialAttackBullets = new List<Projectile>();
        /// <summary>
        /// Target points of rage projectiles. They are cleared only on SpecialAttackStart, so they
        /// outlive the projectiles that produced them.
        /// </summary>
        protected List<Vector3> _specialAttackTargets = new List<Vector3>();

        private AvatarItemEffect.EventData _hitEventData = new AvatarItemEffect.EventData(1, (int)Events.LaunchProjectile);
        private Vector3 _v1 = Vector3.zero;

        public override void Setup (AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            // A null or empty key skips loading and leaves _parameters and _config as they were.
            if (!string.IsNullOrEmpty(paramsKey))
            {
                _parameters = MatchMode.Parameters.GetHeroWeapon(paramsKey);
                _config = _parameters as HeroWeaponParams_Ranged;
            }
        }

        public override void EffectCommandHandler (AvatarItem.EffectCommandEventData eventData)
        {
            // The base handler runs first for every command, including those handled below.
            base.EffectCommandHandler(eventData);
            switch (eventData.commandId)
            {
                case (ushort)Events.SpecialAttackStart:
                    _specialAttackBullets.Clear();
                    _specialAttackTargets.Clear();
                    _specialAttacking = true;
                    // Always announces level 1, whatever level later launches carry.
                    GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(_ownerState.player.character.RoomPlayer, HeroRageLevel.Level1));
                    break;
                case (ushort)Events.SpecialAttackEnd:
                    _specialAttacking = false;
                    if (_rageEndRoutine != null)
                    {
                        StopCoroutine(_rageEndRoutine);
                    }
                    _rageEndRoutine = StartCoroutine(RageEndRoutine());
                    break;
                case (ushort)Events.LaunchProjectile:
                    AvatarItem.EffectParamsEventData effectEvent = (AvatarItem.EffectParamsEventData)eventData;
                    DamageType damageType = (DamageType) effectEvent.ids[0];
                    _heroRageLevel = (HeroRageLevel) effectEvent.ids[1];

                    /// Unpack motion data
                    int i = 0;
                    // Launch layout: ids[0] is the damage type, ids[1] the rage level, ids[2] the
                    // heavy flag. data[0] is the count, data[1..3] the direction, data[4] the
                    // distance, data[5] the target height, then three floats of origin per
                    // projectile; two projectiles need at least 12 floats.
                    int count = (int) effectEvent.data[i++];
                    Vector3 direction = new Vector3 (effectEvent.data[i++], effectEvent.data[i++], effectEvent.data[i++]);

                    Vector3[] bulletMotionData = null;
                    Projectile bullet;
                    int szAttack;
                    int szAttackHit;
                    CollisionData collisionData = null;
                    var distance = effectEvent.data[i++];
                    // The sent height is scaled to three quarters before clamping, so 4 becomes 3.
                    var height = effectEvent.data[i++] * 0.75f;
                    Vector3 heightOffset = Vector3.zero;
                    for (int ii = 0; ii < count; ++ii)
                    {
                        // The origin is read before the switch, so the index advances for every
                        // projectile even when the damage type matches neither case and nothing
                        // launches.
                        Vector3 origin = new Vector3 (effectEvent.data[i++], effectEvent.data[i++], effectEvent.data[i++]);
                        float targetDistance;
                        float targetHeight;
                        float arcHeight;
                        switch (damageType)
                        {
                            /// General attack
                            case DamageType.PrimaryAttack:
                                // ids[2] == 1 selects the heavy variant, which changes the fx,
                                // speed, damage, rage and pool.
                                var heavyAttack = effectEvent.ids[2] == 1;
                                szAttack = (int) (heavyAttack ? _config.heavyAttack : _config.basicAttack);
                                szAttackHit = (int) (heavyAttack ? _config.heavyAttackHit : _config.basicAttackHit);
                                float projectileSpeed = heavyAttack ? _config.heavyAttackProjectileSpeed : _config.primaryAttackProjectileSpeed;
                                int basicAttackDamage = (int) ((heavyAttack ? _config.attackDamageHeavy : _config.attackDamage) * _GetDamageMultiplierAbsolute());
                                int basicAttackRage = (int) (heavyAttack ? _config.attackRageHeavy : _config.attackRage);
                                bool crit = Random.value < _config.critChance;

                                collisionData = new CollisionData()
                                {
                                    damageType = damageType,
                                    hitFx = szAttackHit,
                                    direction = direction
                                };
                                bullet = heavyAttack ? heavyProjectilePool.Get<Projectile>() : primaryProjectilePool.Get<Projectile>();
                                bullet.DamageTrigger.damage = basicAttackDamage;
                                bullet.DamageTrigger.damageMultiplier = (crit ? _config.critDamage : 1f);
                                bullet.DamageTrigger.rage = basicAttackRage;
                                bullet.DamageTrigger.rageLevel = HeroRageLevel.None;
                                // The trigger's type value is 6 for a crit or for any heavy shot
                                // and 1 otherwise, while the AttackAttempt event below uses 6 only
                                // for a crit.
                                bullet.DamageTrigger.damageType = (DamageType)(crit | heavyAttack ? 6 : 1);
                                bullet.DamageTrigger.customData = collisionData;
                                bullet.DamageTrigger.DamageEvent += OnDamageEvent;
                                bullet.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
                                bullet.DamageTrigger.OwnerAvatarState = _ownerState;
                                // Primary shots disable any modifier trigger the pooled projectile
                                // carries and rage shots enable it, so the flag is set on every
                                // launch.
                                if (bullet.ModTrigger)
                                {
                                    bullet.ModTrigger.enabled = false;
                                }
                                // Heavy shots fly straight: their motion data holds only the
                                // origin and a velocity of direction times speed, and they keep
                                // going after hits.
                                if (heavyAttack)
                                {
                                    bullet.stopOnFirstHit = false;
                                    bulletMotionData = new Vector3[2];
                                    bulletMotionData[0] = origin;
                                    bulletMotionData[1] = direction * projectileSpeed;
                                }
                                else
                                {
                                    bullet.stopOnFirstHit = true;
                                    bulletMotionData = new Vector3[3];
                                    bulletMotionData[0] = origin;
                                    // Basic shots arc. A distance of 25 against a 5 to 20 range
                                    // becomes 20, and the height is clamped between this object's
                                    // y and the maximum target height. The apex is the higher of
                                    // origin y and target height, plus the arch height. The target
                                    // is measured from the origin dropped to this object's y.
                                    targetDistance = Mathf.Clamp(distance, _config.basicAttackMinRange, _config.basicAttackMaxRange);
                                    targetHeight = Mathf.Clamp(height, transform.position.y, _config.basicAttackMaxTargetHeight);
                                    arcHeight = Mathf.Max(origin.y, targetHeight) + _config.basicAttackArchHeight;
                                    MotionMath.GetBallisticArc (origin, projectileSpeed, origin.WithY(transform.position.y) + direction * targetDistance + Vector3.up * targetHeight, arcHeight, out bulletMotionData[1], out bulletMotionData[2].x);
                                }
                                Vector2[] modfierData = null;
                                // Subclasses may replace the motion data, fx ids and modifier data
                                // here before launch; the default leaves them unchanged.
                                _OnProjectilePreLaunch(bullet, ref bulletMotionData, ref szAttack, ref szAttackHit, ref modfierData);
                                bullet.Play (_ownerState.player, bulletMotionData, HitCallback, szAttack, szAttackHit, modfierData);
                                _attackEventData.type = (DamageType)(crit == true ? 6 : 1);
                                _attackEventData.heavy = heavyAttack;
                                GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                                break;
                            /// Rage attack
                            case DamageType.RageAttack:
                                Vector3 targetPos;
                                Vector2[] bulletData2;
                                switch (_heroRageLevel)
                                {
                                    case HeroRageLevel.Level1:
                                        szAttack = (int) _config.rage1Attack;
                                        szAttackHit = (int) _config.rage1AttackHit;
                                        basicAttackDamage = (int) (_config.rage1Damage * _GetDamageMultiplierAbsolute());
                                        basicAttackRage = 0;
                                        projectileSpeed = _config.rage1ProjectileSpeed;
                                        // With both bounds at rage1MaxDistance, the clamp yields
                                        // that value whatever distance was sent.
                                        targetDistance = Mathf.Clamp(distance, _config.rage1MaxDistance, _config.rage1MaxDistance);
                                        targetHeight = Mathf.Clamp(height, transform.position.y, _config.basicAttackMaxTargetHeight);
                                        arcHeight = Mathf.Max(origin.y, targetHeight) + _config.rage1ArchHeight;
                                        heightOffset = Vector3.zero;

                                        bullet = specialSlowProjectilePool.Get<Projectile>();
                                        bullet.stopOnFirstHit = false;
                                        // Level 1 raises RageAbilityStart on every launch of that
                                        // level.
                                        GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(_ownerState.player.character.RoomPlayer, HeroRageLevel.Level1));
                                        break;

                                    case HeroRageLevel.Level2:
                                        szAttack = (int) _config.rage2Attack;
                                        szAttackHit = (int) _config.rage2AttackHit;
                                        // With flak enabled, the projectile itself deals no
                                        // damage; the flak area spawned on collision carries
                                        // rage2Damage instead.
                                        basicAttackDamage = (int) ((_config.useRage2Flak ? 0f : _config.rage2Damage) * _GetDamageMultiplierAbsolute());
                                        basicAttackRage = 0;
                                        projectileSpeed = _config.rage2ProjectileSpeed;
                                        targetDistance = Mathf.Clamp(distance, _config.rage2MinDistance, _config.rage2MaxDistance);
                                        targetHeight = Mathf.Clamp(height, transform.position.y, _config.basicAttackMaxTargetHeight);
                                        arcHeight = Mathf.Max(origin.y, targetHeight) + _config.rage2ArchHeight;
                                        heightOffset = Vector3.zero;
                                        // Several level 2 projectiles are spread sideways,
                                        // perpendicular to the direction. A count of 3 with flak
                                        // range 4 gives offsets of -3, 0 and +3, that is 0.75
                                        // times Lerp(-4, 4, ii/2). A single projectile gets no
                                        // offset.
                                        if (count > 1)
                                        {
                                            VectorMath.V3Cross (direction, Vector3.up, out heightOffset);
                                            heightOffset = heightOffset.normalized * 0.75f * Mathf.Lerp(-_config.rage2FlakRange, _config.rage2FlakRange, (float) ii/(count-1));
                                        }

                                        bullet = specialProjectilePool.Get<Projectile>();

                                        if (_config.useRage2Flak)
                                        {
                                            bullet.DamageTrigger.CollisionEvent += OnRage2SpecialCollision;

                                            int telegraphEffectId;
                                            // The telegraph sits on the predicted point at this
                                            // object's height, without target height, and is sized
                                            // from the flak range.
                                            GameManagers.Fx.Play(FxTarget.Everyone, (int) poisonTelegraph, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[3] {origin.WithY(transform.position.y) + direction * targetDistance + heightOffset, Vector3.forward, new Vector3(2.0f,0,2.0f) * _config.rage2FlakRange + UnityEngine.Vector3.up * 3f}), out telegraphEffectId);
                                        }

                                        bullet.stopOnFirstHit = true;
                                        break;
                                    // An unsupported level logs and returns from the whole
                                    // handler, so later projectiles in the same command are not
                                    // launched.
                                    default:
                                        Debug.LogErrorFormat ("Hero Weapon Effect Ranged rage attack doesn't implement level {0}", _heroRageLevel.ToString());
                                        return;
                                }
                                collisionData = new CollisionData()
                                {
                                    damageType = damageType,
                                    hitFx = szAttackHit,
                                    direction = direction
                                };
                                bullet.DamageTrigger.damage = basicAttackDamage;
                                bullet.DamageTrigger.rage = basicAttackRage;
                                bullet.DamageTrigger.damageType = damageType;
                                bullet.DamageTrigger.rageLevel = _heroRageLevel;
                                bullet.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
                                bullet.DamageTrigger.OwnerAvatarState = _ownerState;
                                bullet.DamageTrigger.customData = collisionData;
                                bullet.DamageTrigger.DamageEvent += OnDamageEvent;
                                // Every rage projectile reports its end of life so it can leave
                                // the tracking list.
                                bullet.endOfLifeCallback += _SpecialEndOfLife;
                                if (bullet.ModTrigger)
                                {
                                    bullet.ModTrigger.ownerId = _ownerState.Id;
                                    bullet.ModTrigger.enabled = true;
                                }
                                bulletMotionData = new Vector3[3];
                                bulletMotionData[0] = origin;
                                // The target adds target height and the side offset to the point
                                // distance ahead of the origin at this object's height.
                                targetPos = origin.WithY(_transform.position.y) + direction * targetDistance + Vector3.up * targetHeight + heightOffset;
                                MotionMath.GetBallisticArc (origin, projectileSpeed, targetPos, arcHeight, out bulletMotionData[1], out bulletMotionData[2].x);
                                bulletData2 = null;
                                // Rage points are reset on each rage launch, once per projectile.
                                _ownerState.RagePoints = 0;
                                _OnProjectilePreLaunch(bullet, ref bulletMotionData, ref szAttack, ref szAttackHit, ref bulletData2);
                                bullet.Play (_ownerState.player, bulletMotionData, HitCallback, szAttack, szAttackHit, bulletData2);
                                // Tracking the projectile and restarting the end routine postpones
                                // RageAbilityEnd until this projectile and the others are gone.
                                _specialAttackBullets.Add(bullet);
                                _specialAttackTargets.Add(targetPos);
                                if (_rageEndRoutine != null)
                                {
                                    StopCoroutine(_rageEndRoutine);
                                }
                                _rageEndRoutine = StartCoroutine(RageEndRoutine());
                                _attackEventData.type = DamageType.RageAttack;
                                GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                                break;
                        }
                    }
                    break;
            }
        }

        protected virtual void _SpecialEndOfLife (Projectile projectile)
        {
            // Unsubscribes itself, so a pooled projectile handed out again does not call back
            // here, then drops it from tracking.
            projectile.endOfLifeCallback -= _SpecialEndOfLife;
            _specialAttackBullets.Remove(projectile);
        }

        /// <summary>
        /// Waits at least one frame, then until no tracked rage projectiles remain. It then raises
        /// RageAbilityEnd with the level of the last launch command, through the shared rage event
        /// data.
        /// </summary>
        private IEnumerator RageEndRoutine()
        {
            yield return null;
            yield return new WaitUntil(() => { return _specialAttackBullets.Count == 0; });
            _rageEventData.level = _heroRageLevel;
            GameManagers.Events.Trigger("RageAbilityEnd", _rageEventData);
        }

        protected void HitCallback (DamageTrigger.CollisionData data)
        {
        }

        /// <summary>
        /// Parameters are passed by reference so an override can swap the arrays and fx ids used by
        /// the following Play.
        /// </summary>
        protected virtual void _OnProjectilePreLaunch (Projectile projectile, ref Vector3[] motionData, ref int fx, ref int hitFx, ref Vector2[] data2)
        {
        }
        
        public override bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            // Reports a target only for positive damage to an actual receiver with a non-bot
            // owner; the base handler runs in every case and its result is returned.
            if (damageReceiver != null && damageDealt > 0f && !_ownerState.player.character.RoomPlayer.IsBot())
            {
                SendEffectEvent(c_msgHasTargeted, null);
            }
            return base.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }

        /// <summary>
        /// Attached to each projectile's trigger as customData, adding the attack's damage type,
        /// hit fx id and direction.
        /// </summary>
        public class CollisionData : DamageTrigger.CollisionData
        {
            public DamageType damageType;
            public int hitFx;
            public Vector3 direction;
        }

        public void OnRage2SpecialCollision (DamageTrigger.CollisionData data)
        {
            var flak = posionFlakPool.Get<WeaponFlakArea>();
            // Spawns a flak area at the impact point with the raw rage2Damage, the rage-attack
            // type and the flak range, duration and fx from config; its hits go to
            // _OnDamageEventFlak.
            flak.Setup(_ownerState, data.collisionPoint, (int) _config.rage2Damage, DamageType.RageAttack, 0, _config.rage2FlakRange, _config.rage2FlakTime, (int)_config.rage2Flak, _OnDamageEventFlak);
        }

        public override float GetDistanceToDamage (Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            // float.MaxValue under the final square root marks no reach, so unhandled types, or
            // rage with no active special, give about 1.8e19.
            float result = float.MaxValue;
            switch (damageType)
            {
                case DamageType.PrimaryAttack:
                case DamageType.CriticalAttack:
                    return VectorMath.V3DistanceToForwardRay(_transform, pos);
                case DamageType.RageAttack:
                    if (_specialAttacking)
                    {
                        /// Level 1 special is a beam
                        if (_heroRageLevel == HeroRageLevel.Level1)
                        {
                            return VectorMath.V3DistanceToForwardRay(_transform, pos);
                        }

                        // Picks the nearest stored target: one 10 units away on XZ with flak range
                        // 4 scores 36 here and 6 once rooted, and a point inside the circle scores
                        // 0. Targets from earlier launches stay until the next SpecialAttackStart.
                        for (int i = 0, count = _specialAttackTargets.Count; i < count; ++i)
                        {
                            // The flak range is taken from the XZ distance, floored at 0, and
                            // squared to match the square root below.
                            float f = Mathf.Pow(Mathf.Max(Mathf.Sqrt(VectorMath.V3DeltaSqrMagnitudeXZ(pos, _specialAttackTargets[i])) - _config.rage2FlakRange, 0f), 2f);
                            if (f < result)
                            {
                                result = f;
                            }
                        }
                    }
                    break;
            }
            return Mathf.Sqrt(result);
        }

        private bool _OnDamageEventFlak (DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            // Flak hits play the rage 2 hit fx raised by the flak range above the receiver, with
            // damage numbers only for a non-bot owner.
            if (damageTrigger != null && damageReceiver != null && damageDealt > 0f)
            {
                int fx;
                var effectPlayData = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[1]);
                effectPlayData.data[0] = damageReceiver.transform.position + Vector3.up * _config.rage2FlakRange;
                if (!_ownerState.player.character.RoomPlayer.IsBot())
                {
                    effectPlayData.dmgData = new GameFxManager.DamageFxData()
                    {
                        dmgType = (int) damageTrigger.damageType,
                        damage = Mathf.RoundToInt(damageTrigger.damage * damageTrigger.damageMultiplier)
                    };
                }
                GameManagers.Fx.Play(FxTarget.Everyone, (int) _config.rage2AttackHit, effectPlayData, out fx);
            }
            // Calls the base directly, bypassing this class's OnDamageEvent override, so flak hits
            // do not send c_msgHasTargeted.
            return base.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }
    }
}
