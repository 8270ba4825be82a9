/*
 * Drives a boss's three weapon modes: a timed melee slash, a gun that fires hitscan rays or, when
 * the boss is upgraded, cannon balls, and a rage barrage of rockets that burst into flak areas.
 * Setup wires the melee DamageArea, the gun DamageTrigger and the geometry's attack-phase and
 * animator events into this class. Animator events arm the melee slash, and FixedUpdate keeps it
 * armed only while the attack phase is 2. Commands toggle gun fire and start or stop the rocket
 * coroutine, and FixedUpdate then paces shots with a cooldown. Damage sources report hits through
 * handlers from _GetOnDamageEventHandler, which add hit fx before calling the base handler.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossWeaponEffect_Warhog : BossWeaponEffect
    {
        /// <summary>
        /// Command ids used by EffectCommandHandler and SendEffectEvent; the request ids arrive as
        /// commands, while the status, launch and cannon ids go out as effect events.
        /// </summary>
        public const int c_gunFireStartReq      = 20;
        public const int c_gunFireStopReq       = 21;
        public const int c_rocketBarrageStartReq= 22;
        public const int c_rocketBarrageStopReq = 23;
        public const int c_rocketLaunched       = 24;
        public const int c_gunFireStatus        = 25;
        public const int c_meleeTelegraph       = 26;
        public const int c_cannonFire           = 27;
        #region Inspector
        [Header("Melee Attack")]
        public Rigidbody weaponRb;
        /// <summary>
        /// FixedUpdate moves weaponRb onto the geometry's meleeWeaponRoot at each step of phase 2,
        /// so this collider follows the animated weapon.
        /// </summary>
        public CapsuleCollider weaponCol;
        public DamageRate attackDamageRate = DamageRate.Retrigger;
        /// <summary>
        /// Seconds a slash stays armed after a MeleeHit event; FixedUpdate counts it down only
        /// during phase 2.
        /// </summary>
        public float meleeSlashTime = 0.75f;
        public DamageArea weaponDamageArea;

        /// <summary>
        /// weaponWidth scales both the random muzzle offset of each gun ray and the muzzle overlap
        /// sphere, whose radius is 0.75 × width (3 with the default 4).
        /// </summary>
        [Header("Ranged Attack")]
        public float weaponWidth = 4f;
        /// <summary>
        /// Used as the aim height for cannon balls and as an upward offset on gun ray targets.
        /// </summary>
        public float targetExtraHeight = 10f;
        /// <summary>
        /// _FireGun feeds colliders to this trigger directly through OnTriggerEnter and
        /// ColliderCheck.
        /// </summary>
        public DamageTrigger gunDamageTrigger;
        public ObjectPool cannonProjectilePool;
        public ObjectPool cannonFlakPool;

        [Header("Rage Attack")]
        public ObjectPool rageRocketPool;
        public ObjectPool rageFlakPool;
        #endregion

        #region Private Properties
        /// <summary>
        /// Same object as _parameters, cast to the Warhog type; later code reads it without null
        /// checks, so the params key must resolve to BossWeaponParams_Warhog.
        /// </summary>
        BossWeaponParams_Warhog _hogParams;
        BossGeometry_Warhog _hogGeo;
        HeroAttackStateBehavior _oldBeh;
        BossAvatarState _bAS;
        /// <summary>
        /// Scratch vectors written by GetDistanceToDamage.
        /// </summary>
        Vector3 _v1 = Vector3.zero, _v2 = Vector3.zero;
        Transform _transform;
        #endregion

        #region States
        /// <summary>
        /// Last phase reported by the geometry's attack-state behaviour; in phase 2 the melee
        /// weapon tracks and stays armed, and in phase 0 MeleeHit events are ignored.
        /// </summary>
        int _localAttackPhase;
        float _slashTimeLeft;
        /// <summary>
        /// Mirrors whether the melee area and collider are enabled, so that _EnableDamageColliders
        /// acts only on changes.
        /// </summary>
        bool _meleeDamageActive;
        bool _gunFiringActive;
        /// <summary>
        /// Seconds until the next shot, drained at a rate scaled by attack speed; it can go
        /// negative, and that debt carries into the next interval.
        /// </summary>
        float _gunCooldownLeft;
        /// <summary>
        /// Lazily sized to 5, so a gun ray reports at most five colliders.
        /// </summary>
        RaycastHit[] _gunHits;
        Collider[] _gunMuzzleHitBuffer;
        /// <summary>
        /// Handle of the running barrage, kept so that a new start can stop the old one.
        /// </summary>
        Coroutine _rocketBarrageRoutine;
        #endregion

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            // This cache must exist before any _GetOnDamageEventHandler call below, because that
            // method looks it up.
            _fxDamageDelegates = new System.Collections.Generic.Dictionary<GameFxAssetReference, DamageTrigger.DamageDelegate>();
            _parameters = MatchMode.Parameters.GetBossWeapon(paramsKey);
            _hogParams = _parameters as BossWeaponParams_Warhog;

            // Bind to needed items
            _bAS = owner as BossAvatarState;
            // Both subscriptions go through _GetHogGeo, which also caches _hogGeo; _FireGun,
            // _FireCannon and _CannonBallRoutine read that field directly.
            _GetHogGeo().AttackStateBehavior.OnAttackPhaseChanged += _OnAttackPhaseChanged;
            _GetHogGeo().OnAnimatorEvent += _OnAnimEvent;

            // Melee Hookup
            weaponDamageArea.Owner = owner.player.Id;
            weaponDamageArea.TeamId = owner.player.character.RoomPlayer.TeamId;
            weaponDamageArea.OwnerAvatarState = owner;
            weaponDamageArea.DamageEvent += _GetOnDamageEventHandler();
            // Register Melee Collision Callback in order to spawn hit fx on collision
            weaponDamageArea.CollisionEvent += _OnMeleeDamageCollision;
            // Melee starts disarmed; only _EnableDamageColliders turns the area and collider back
            // on.
            weaponDamageArea.enabled = false;
            weaponDamageArea.rageLevel = HeroRageLevel.None;
            weaponDamageArea.damageType = DamageType.SecondaryAttack;
            weaponDamageArea.damageRate = attackDamageRate;
            weaponCol.enabled = false;

            // Ranged Hookup
            gunDamageTrigger.Owner = owner.player.Id;
            gunDamageTrigger.TeamId = owner.player.character.RoomPlayer.TeamId;
            gunDamageTrigger.OwnerAvatarState = owner;
            gunDamageTrigger.DamageEvent += _GetOnDamageEventHandler(_hogParams.gunHitFx);
            gunDamageTrigger.damageRate = DamageRate.Retrigger;
            gunDamageTrigger.damageType = DamageType.PrimaryAttack;
            gunDamageTrigger.enabled = true;
            // Holds at most five colliders overlapping the muzzle per shot.
            _gunMuzzleHitBuffer = new Collider[5];

            _transform = transform;

            // Unregistered again in OnDestroy.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncRequest);
        }

        /// <summary>
        /// Plays the melee hit fx at the contact point, but only when the receiver is unshielded
        /// and its minimumPriority does not exceed the trigger's priority. Damage figures are
        /// attached only when the owner is not a bot.
        /// </summary>
        void _OnMeleeDamageCollision(DamageTrigger.CollisionData collisionData)
        {
            if (collisionData.collider != null && collisionData.trigger != null && collisionData.receiver != null &&
                !collisionData.receiver.IsShielded && collisionData.receiver.minimumPriority <= collisionData.trigger.priority)
            {
                var playFxData = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[1]);
                playFxData.data[0] = collisionData.collisionPoint;
                if (!_ownerState.player.character.RoomPlayer.IsBot())
                {
                    playFxData.dmgData =
                        new GameFxManager.DamageFxData()
                        {
                            dmgType = (int)collisionData.trigger.damageType,
                            damage = collisionData.trigger.damage
                        };
                }
                GameManagers.Fx.Play(FxTarget.Everyone, (int)_hogParams.meleeHitFx, playFxData, out _);
            }
        }

        void FixedUpdate()
        {
            // Update Melee Attack
            if (_localAttackPhase == 2)
            {
                // Keeps weaponCol on the animated weapon root at every physics step of the attack
                // phase.
                weaponRb.MovePosition(_GetHogGeo().meleeWeaponRoot.position);
                weaponRb.MoveRotation(_GetHogGeo().meleeWeaponRoot.rotation);
                if (_slashTimeLeft > 0)
                    _slashTimeLeft -= Time.fixedDeltaTime;
                // Disarms once the timer runs out; repeated calls with the same value do nothing
                // inside _EnableDamageColliders.
                _EnableDamageColliders(_slashTimeLeft > 0);
            }
            else if (_slashTimeLeft > 0)
            {
                // Leaving phase 2 cancels a slash started by an animator event, so outside phase 2
                // melee damage lasts at most until the next fixed step.
                _slashTimeLeft = 0;
                _EnableDamageColliders(false);
            }

            // Update Ranged Attack
            if (_gunFiringActive)
            {
                if (_gunCooldownLeft > 0)
                {
                    // The cooldown drains faster with a higher AttackSpeedMultiplier; for example,
                    // a multiplier of 1.5 with a fixedDeltaTime of 0.02 drains 0.03 per step.
                    _gunCooldownLeft -= Time.fixedDeltaTime * _ownerState.ModifierStack.GetResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier);
                    return;
                }
                else if (_bAS.Upgraded)
                {
                    _FireCannon();
                    // Adding rather than assigning keeps leftover negative time, so the average
                    // rate holds; still, at most one shot fires per fixed step. With a
                    // cannonFireRate of 2, each shot adds 0.5 s.
                    _gunCooldownLeft += 1 / _hogParams.cannonFireRate;
                }
                else
                {
                    _FireGun();
                    _gunCooldownLeft += 1 / _hogParams.fireRate;
                }
            }
        }

        #region Command Processing
        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
        {
            base.EffectCommandHandler(eventData);
            switch (eventData.commandId)
            {
                case c_gunFireStartReq:
                    // Duplicate start requests are ignored, so they neither reset the cooldown nor
                    // rebroadcast status. A fresh start zeroes the cooldown, so the first shot
                    // fires on the next fixed step.
                    if (!_gunFiringActive)
                    {
                        _gunFiringActive = true;
                        _gunCooldownLeft = 0;
                        // Status goes out only while the owner is alive, but the firing flag
                        // changes regardless.
                        if (_ownerState.CurrentState == AvatarState.State.Alive)
                        {
                            SendEffectEvent(c_gunFireStatus, BoolEventData.c_True);
                        }
                    }
                    break;
                case c_gunFireStopReq:
                    if (_gunFiringActive)
                    {
                        _gunFiringActive = false;
                        if (_ownerState.CurrentState == AvatarState.State.Alive)
                        {
                            SendEffectEvent(c_gunFireStatus, BoolEventData.c_False);
                        }
                    }
                    break;
                case c_rocketBarrageStartReq:
                    // Restarting stops any running barrage first, so two salvos from this
                    // component never interleave.
                    if (_rocketBarrageRoutine != null)
                        StopCoroutine(_rocketBarrageRoutine);
                    _rocketBarrageRoutine = StartCoroutine(_RocketBarrageRoutine());
                    break;
                case c_rocketBarrageStopReq:
                    // The handle is kept after stopping; a later start calls StopCoroutine on it
                    // again before launching.
                    if (_rocketBarrageRoutine != null)
                        StopCoroutine(_rocketBarrageRoutine);
                    break;
            }
        }

        IEnumerator _RocketBarrageRoutine()
        {
            // Spreads the rockets evenly over the salvo: a duration of 2 s with 8 rockets gives
            // 0.25 s between launches, and the wait also follows the last rocket. With a count of
            // 0 the loop never runs, so the delay is unused.
            var rocketLaunchDelay = _hogParams.rageSalvoDuration / _hogParams.rageSalvoRocketCount;
            for (var i = 0; i < _hogParams.rageSalvoRocketCount; i++)
            {
                _LaunchRocket(i);
                // Each launch is broadcast with its index, the same index passed to the geometry.
                SendEffectEvent(c_rocketLaunched, new IntEventData(i));
                yield return new WaitForSeconds(rocketLaunchDelay);
            }
            yield return null;
        }

        void _LaunchRocket(int rocketIdx)
        {
            // The geometry supplies the launch origin and a velocity, which is then scaled by the
            // rocket speed for the current upgrade state.
            _GetHogGeo().LaunchRocket(rocketIdx, out var origin, out var velocity);

            var rage = rageRocketPool.Get<Projectile>();
            rage.DamageTrigger.Owner = _ownerState.Id;
            rage.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            rage.DamageTrigger.OwnerAvatarState = _ownerState;
            // The rocket itself carries zero damage and rage; its damage comes from the flak area
            // spawned in RageRocket_CollisionEvent.
            rage.DamageTrigger.damage = 0;
            rage.DamageTrigger.rage = 0;
            rage.DamageTrigger.damageType = DamageType.RageAttack;
            rage.DamageTrigger.DamageEvent += _GetOnDamageEventHandler(_hogParams.rageHitFx);

            // Each rocket aims at a random point on a disc around the geometry's Target, using the
            // 2D offset's x and y as world x and z and raising it by 1. The disc is larger when
            // the boss is upgraded.
            var offset = Random.insideUnitCircle * (_bAS.Upgraded ? _hogParams.rageSalvoRadiusUpgraded : _hogParams.rageSalvoRadius);
            var flakSalvoTarget = _GetHogGeo().Target + new Vector3(offset.x, 1, offset.y);
            rage.Play(
                _ownerState.player,
                new[]
                {
                    origin,
                    velocity * (_bAS.Upgraded ? _hogParams.rocketVelocityUpgraded : _hogParams.rocketVelocity),
                    flakSalvoTarget
                },
                RageRocket_CollisionEvent,
                (int)(_bAS.Upgraded ? _hogParams.rageProjectileFxUpgraded : _hogParams.rageProjectileFx),
                hitFx: 0,
                new[] { new Vector2(_bAS.Upgraded ? _hogParams.rageFlakRadiusUpgraded : _hogParams.rageFlakRadius, 0) });
        }

        /// <summary>
        /// Turns a rocket impact into a one-shot, high-priority, shield-breaking flak area at the
        /// collision point. Its damage is the flak damage times the absolute multiplier, truncated
        /// by the int cast: 25 × 1.5 = 37.5 becomes 37.
        /// </summary>
        private void RageRocket_CollisionEvent(DamageTrigger.CollisionData obj)
        {
            var flak = rageFlakPool.Get<WeaponFlakArea>();
            flak.DamageArea.breakShield = true;
            flak.DamageArea.priority = DamagePriority.High;
            flak.DamageArea.OwnerAvatarState = _ownerState;
            flak.DamageArea.damageRate = DamageRate.OneShot;

            flak.Setup(
                _ownerState,
                obj.collisionPoint,
                (int)((_bAS.Upgraded ? _hogParams.rageFlakDamageUpgraded : _hogParams.rageFlakDamage) * _GetDamageMultiplierAbsolute()),
                DamageType.RageAttack,
                rage: 0,
                _bAS.Upgraded ? _hogParams.rageFlakRadiusUpgraded : _hogParams.rageFlakRadius,
                _hogParams.rageFlakDuration,
                (int)_hogParams.rageFlakFx,
                _GetOnDamageEventHandler(_hogParams.rageHitFx));
        }
        #endregion

        #region Melee Processing
        /// <summary>
        /// MeleeHit1 and MeleeHit2 load their damage, rage and stun values, restart the slash timer
        /// and arm the weapon, unless the phase is 0. If the weapon is already armed,
        /// _EnableDamageColliders returns early, so the new damage values apply but the multiplier
        /// and the AttackAttempt event are not refreshed.
        /// </summary>
        void _OnAnimEvent(string animEvent)
        {
            switch (animEvent)
            {
                case "MeleeHit1":
                    if (_localAttackPhase == 0) return;
                    _PrepareMeleeDamageTrigger(1);
                    _slashTimeLeft = meleeSlashTime;
                    _EnableDamageColliders(true);
                    break;
                case "MeleeHit2":
                    if (_localAttackPhase == 0) return;
                    _PrepareMeleeDamageTrigger(2);
                    _slashTimeLeft = meleeSlashTime;
                    _EnableDamageColliders(true);
                    break;
                case "MeleeHitStop":
                    // MeleeHitStop acts in any phase.
                    _slashTimeLeft = 0;
                    _EnableDamageColliders(false);
                    break;
                default: break;
            }
        }
        /// <summary>
        /// Unknown hit types leave the previous values on the area.
        /// </summary>
        void _PrepareMeleeDamageTrigger(int meleeHitType)
        {
            switch (meleeHitType)
            {
                case 1:
                    weaponDamageArea.damage = _hogParams.meleeHitDamage1;
                    weaponDamageArea.rage = _hogParams.meleeHitRage1;
                    weaponDamageArea.throwTime = _hogParams.stunDuration1;
                    break;
                case 2:
                    weaponDamageArea.damage = _hogParams.meleeHitDamage2;
                    weaponDamageArea.rage = _hogParams.meleeHitRage2;
                    weaponDamageArea.throwTime = _hogParams.stunDuration2;
                    break;
                default: break;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Any phase other than 2 cancels the slash at once instead of waiting for FixedUpdate.
        /// </summary>
        void _OnAttackPhaseChanged(int phase)
        {
            _localAttackPhase = phase;
            if (phase != 2)
            {
                _slashTimeLeft = 0;
                _EnableDamageColliders(false);
            }
        }

        /// <summary>
        /// One delegate per hit fx reference, built on the first request and reused afterwards.
        /// </summary>
        System.Collections.Generic.Dictionary<GameFxAssetReference, DamageTrigger.DamageDelegate> _fxDamageDelegates;
        private DamageTrigger.DamageDelegate _GetOnDamageEventHandler(GameFxAssetReference hitFx = null)
        {
            // With no fx, the base OnDamageEvent is returned directly and nothing is cached.
            if (hitFx == null) return OnDamageEvent;
            if (_fxDamageDelegates.TryGetValue(hitFx, out var handler)) return handler;

            handler = (damageTrigger, damageReceiver, damageDealt) =>
            {
                // Fx plays only for receivers with a valid owner, positive damage and a non-zero
                // fx id; the base handler runs in every case.
                if (damageReceiver.OwnerId != EntityId.Invalid && damageDealt > 0 && (int)hitFx != 0)
                {
                    // Uses the point on the receiver's first player collider nearest the trigger,
                    // or the receiver's position if it has no player collision, then jitters it
                    // within maxSpreadDistance.
                    var hitPosition = damageReceiver.playerCollision != null ?
                        damageReceiver.playerCollision.Colliders[0].ClosestPoint(damageTrigger.transform.position) : damageReceiver.transform.position;
                    hitPosition += Random.insideUnitSphere * _hogParams.maxSpreadDistance;

                    var playFxData = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[2]);
                    playFxData.data[0] = hitPosition;
                    // The second point is the unit direction from the hit back toward this weapon.
                    playFxData.data[1] = -(hitPosition - transform.position).normalized;
                    if (!_ownerState.player.character.RoomPlayer.IsBot())
                    {
                        playFxData.dmgData =
                            new GameFxManager.DamageFxData()
                            {
                                dmgType = (int)damageTrigger.damageType,
                                damage = (int)damageDealt
                            };
                    }
                    GameManagers.Fx.Play(FxTarget.Everyone, (int)hitFx, playFxData, out _);
                }
                return base.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
            };

            _fxDamageDelegates.Add(hitFx, handler);
            return handler;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Acts only on a change of state. On arming, a positive multiplier gains
        /// meleeUpgradeDamageBuff when upgraded (1.2 + 0.5 = 1.7), while a multiplier of zero or
        /// less becomes 0 even when upgraded. Only arming triggers AttackAttempt.
        /// </summary>
        void _EnableDamageColliders(bool enable)
        {
            if (_meleeDamageActive == enable) return; // avoid changing const properties unnecessarily
            if (enable)
            {
                var damageMultiplier = _GetDamageMultiplierAbsolute();
                weaponDamageArea.damageMultiplier = damageMultiplier > 0 ? (_bAS.Upgraded ? damageMultiplier + _hogParams.meleeUpgradeDamageBuff : damageMultiplier) : 0;

                _attackEventData.type = DamageType.SecondaryAttack;
                GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                weaponDamageArea.enabled = true;
                weaponCol.enabled = true;
            }
            else
            {
                weaponDamageArea.enabled = false;
                weaponCol.enabled = false;
            }
            _meleeDamageActive = enable;
        }
        void _FireGun()
        {
            // Uses the cached field, so shots are skipped until _GetHogGeo has stored a geometry.
            if (_hogGeo == null) return;

            if (_gunHits == null)
                _gunHits = new RaycastHit[5];

            // Choose hit target
            Vector2 circle = Random.insideUnitCircle;
            // The aim point is a random spot within maxSpreadDistance of the Target on the XZ
            // plane, raised by targetExtraHeight.
            var targetOffsetActual = (Vector3)(circle * _hogParams.maxSpreadDistance);
            var targetPosActual = _GetHogGeo().Target + new Vector3(targetOffsetActual.x, targetExtraHeight, targetOffsetActual.y);

            // Choose intermediate offset
            var spreadOffset = _hogParams.accuracyCurve.Evaluate(Random.value) * circle * weaponWidth;
            // The same unit-circle sample, scaled by accuracyCurve at a random input and by
            // weaponWidth, shifts the ray origin; the next line rotates it into the firepoint's
            // frame.
            var intermediateOffset = new Vector3(spreadOffset.x, 0, spreadOffset.y);
            intermediateOffset = _hogGeo.rangedFirepoint.rotation * intermediateOffset;

            gunDamageTrigger.damage = _hogParams.gunHitDamage;
            gunDamageTrigger.rage = _hogParams.gunHitRage;
            gunDamageTrigger.damageMultiplier = _GetDamageMultiplierAbsolute();
            gunDamageTrigger.ResetTargets();

            // hit ourselves if inside a player already
            Vector3 origin;
            {
                // Colliders already inside the muzzle sphere are fed to the trigger directly,
                // because a physics ray that starts inside a collider does not report it.
                var count = Physics.OverlapSphereNonAlloc(_hogGeo.rangedFirepoint.position, weaponWidth * 0.75f, _gunMuzzleHitBuffer, gunDamageTrigger.layerMask);
                for (var i = 0; i < count; i++)
                    gunDamageTrigger.OnTriggerEnter(_gunMuzzleHitBuffer[i]);
                origin = _hogGeo.rangedFirepoint.position + intermediateOffset;
            }
            // The ray length equals the distance to the aim point, so nothing beyond it is hit,
            // and at most five hits fill _gunHits.
            var hits = Physics.RaycastNonAlloc(origin, targetPosActual - origin, _gunHits, VectorMath.V3DeltaMagnitude(origin, targetPosActual), gunDamageTrigger.layerMask);
            if (hits > 0)
            {
                for (var i = 0; i < hits; i++)
                {
                    gunDamageTrigger.ColliderCheck(_gunHits[i].collider, out var isFatal);
                    // Stops passing hits on once ColliderCheck reports a fatal one.
                    if (isFatal) break;
                }
            }

            _attackEventData.type = DamageType.SecondaryAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
        }
        /// <summary>
        /// Starts one cannon-ball flight per call and announces the shot while the owner is alive.
        /// </summary>
        void _FireCannon()
        {
            if (_hogGeo == null) return;

            StartCoroutine(_CannonBallRoutine());
            if (_ownerState.CurrentState == AvatarState.State.Alive)
            {
                SendEffectEvent(c_cannonFire, BoolEventData.c_True);
            }

            _attackEventData.type = DamageType.SecondaryAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
        }

        /// <summary>
        /// Spawns two overlapping flak areas from rageFlakPool at the burst point. The first is a
        /// one-shot, medium-priority primary hit with gun hit fx; the second is a continuous,
        /// low-priority environment area that plays the explosion fx for cannonFireFlakTime.
        /// Neither breaks shields, and both scale damage by the absolute multiplier and truncate it
        /// to int.
        /// </summary>
        void _SpawnCannonFlakAtPos(Vector3 pos)
        {
            // Damage
            WeaponFlakArea flak0 = rageFlakPool.Get<WeaponFlakArea>();
            {
                flak0.DamageArea.breakShield = false;
                flak0.DamageArea.priority = DamagePriority.Medium;
                flak0.DamageArea.OwnerAvatarState = _ownerState;
                flak0.DamageArea.damageRate = DamageRate.OneShot;
                flak0.Setup(
                    _ownerState,
                    pos,
                    (int)(_hogParams.rageFlakDamage * _GetDamageMultiplierAbsolute()),
                    DamageType.PrimaryAttack,
                    rage: 0,
                    _hogParams.cannonFlakRadius,
                    _hogParams.cannonFlakTime,
                    0,
                    _GetOnDamageEventHandler(_hogParams.gunHitFx));
            }

            WeaponFlakArea flak1 = rageFlakPool.Get<WeaponFlakArea>();
            {
                var damageArea = flak1.DamageArea;
                damageArea.breakShield = false;
                damageArea.priority = DamagePriority.Low;
                damageArea.OwnerAvatarState = _ownerState;
                damageArea.damageRate = DamageRate.Continuous;
                flak1.Setup(
                    _ownerState,
                    pos,
                    (int)(_hogParams.cannonFireFlakDamage * _GetDamageMultiplierAbsolute()),
                    DamageType.Environment,
                    rage: 0,
                    _hogParams.cannonFlakRadius,
                    _hogParams.cannonFireFlakTime,
                    (int)_hogParams.cannonExplosionFlakFx,
                    _GetOnDamageEventHandler());
            }
        }

        /// <summary>
        /// Flies a cannon ball toward the aim point and bursts it either on collision or when its
        /// flight time to the aim point runs out, whichever comes first.
        /// </summary>
        IEnumerator _CannonBallRoutine()
        {
            // Local Variables
            var goalPos = -(_hogGeo.rangedFirepoint.position - Extensions.WithY(_GetHogGeo().Target, targetExtraHeight)).normalized;
            // goalPos is the unit direction from the firepoint to the Target taken at height
            // targetExtraHeight, and goalMag is that distance. The flight time t follows from
            // these: 30 units at speed 60 gives 0.5 s, or about 25 fixed steps of 0.02 s.
            var goalMag = VectorMath.V3DeltaMagnitude(Extensions.WithY(_GetHogGeo().Target, targetExtraHeight), _hogGeo.rangedFirepoint.position);
            float t = goalMag / _hogParams.cannonBulletSpeed;
            // Set by the collision callback and polled by the loop below, so a ball that has hit
            // something is not burst a second time.
            bool exploded = false;

            // Spawn cannon ball
            var weaponBullet = cannonProjectilePool.Get<WeaponBulletArea>();
            // The ball itself deals no damage; only its burst does.
            weaponBullet.DamageTrigger.damage = 0;
            weaponBullet.DamageTrigger.requireDamageToCollide = false;
            weaponBullet.DamageTrigger.floorAlwaysValid = true;
            // Launch cannon ball
            weaponBullet.Play(
                _bAS.player,
                _hogGeo.rangedFirepoint.position,
                goalPos * _hogParams.cannonBulletSpeed,
                collisionData =>
                {
                    _SpawnCannonFlakAtPos(weaponBullet.transform.position);
                    exploded = true;
                    weaponBullet.Stop();
                },
                (int)_hogParams.cannonProjectileFx);

            while (!exploded && t > 0)
            {
                t -= Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Airbursts wherever the ball is when its flight time ends.
            if (!exploded)
            {
                _SpawnCannonFlakAtPos(weaponBullet.transform.position);
                weaponBullet.Stop();
            }
        }
        #endregion

        /// <summary>
        /// Answers a resync request by resending only an active-fire status; an idle gun sends
        /// nothing.
        /// </summary>
        void _OnResyncRequest(IEventData data)
        {
            if (_ownerState.CurrentState == AvatarState.State.Alive && _gunFiringActive)
            {
                SendEffectEvent(c_gunFireStatus, BoolEventData.c_True);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Skips unregistering when no event manager is available.
            GameManagers.Events?.UnregisterCallback("ResReq", _OnResyncRequest);
        }

        /// <summary>
        /// Estimates how far pos is from being hit by the given attack aimed at targetPos. Results
        /// are clamped at 0, and unhandled damage types return float.MaxValue.
        /// </summary>
        public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            switch (damageType)
            {
                case DamageType.RageAttack:
                    // A point 12 units from the salvo centre with a rageSalvoRadius of 5 gives 7.
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(targetPos, pos) - _hogParams.rageSalvoRadius, 0);

                case DamageType.PrimaryAttack:
                    // Work on the XZ plane: if pos's squared distance from the firepoint plus the
                    // squared spread exceeds the target's, the flat distance to the target is
                    // returned. With the target 20 away and a spread of 5, a pos 19.5 away gives
                    // 380.25 + 25 > 400.
                    var firepoint = _GetHogGeo().rangedFirepoint.position;
                    // In the cone
                    if (VectorMath.V3DeltaSqrMagnitudeXZ(firepoint, pos) + (_hogParams.maxSpreadDistance * _hogParams.maxSpreadDistance) >
                        VectorMath.V3DeltaSqrMagnitudeXZ(targetPos, firepoint))
                        return VectorMath.V3DeltaMagnitudeXZ(pos, targetPos);

                    // Otherwise, points behind the firepoint relative to the aim direction return
                    // their straight distance to it, and points ahead return their distance to the
                    // firing ray minus half the spread.
                    VectorMath.V3Sub(pos, firepoint, out _v1);
                    VectorMath.V3Sub(targetPos, firepoint, out _v2);
                    _v2.Normalize();
                    // Comes from behind
                    if (VectorMath.V3Dot(_v1, _v2) < 0)
                    {
                        return _v1.magnitude;
                    }
                    return Mathf.Max(VectorMath.V3DistanceToRay(firepoint, _v2, pos) - _hogParams.maxSpreadDistance / 2, 0);

                case DamageType.SecondaryAttack:
                    // Melee measures from this transform: points behind it return their distance,
                    // and points ahead return the distance minus the weapon capsule height,
                    // clamped at 0.
                    VectorMath.V3Sub(pos, _transform.position, out _v1);
                    VectorMath.V3Sub(targetPos, _transform.position, out _v2);
                    // Comes from behind
                    if (VectorMath.V3Dot(_v1, _v2) < 0)
                    {
                        return _v1.magnitude;
                    }
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(_transform.position, pos) - weaponCol.height, 0);

                default:
                    return float.MaxValue;
            }
        }

        /// <summary>
        /// Fetches and caches the avatar geometry on the first call. The as-cast yields null for
        /// other geometry types, in which case the geometry is fetched again on the next call.
        /// </summary>
        BossGeometry_Warhog _GetHogGeo()
        {
            if (_hogGeo == null)
                _hogGeo = _ownerState.avatar.Geometry as BossGeometry_Warhog;
            return _hogGeo;
        }
    }
}
