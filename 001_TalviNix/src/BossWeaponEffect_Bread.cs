/*
 * Drives the Bread boss weapon's effects. Setup wires the damage areas, the damage receiver and
 * optional minion spawners from the config returned by GetCurrentWeaponParams, and
 * EffectCommandHandler maps incoming command ids to attack coroutines, bullet launches or slap
 * commands. Bullets come from pools, and a hit calls OnBulletHit, which spawns a flak area and,
 * for upgraded shots, a spread of ballistic projectiles; the upgraded flag travels from launch to
 * hit inside a CrumbData. Both damage-event handlers play a hit effect before passing on to the
 * base OnDamageEvent. GetDistanceToDamage reads _config and the bounds cached in Setup, so Setup
 * must run first.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossWeaponEffect_Bread : BossWeaponEffect
    {
        /// <summary>
        /// The values are matched against data.commandId by casting, so their order and the zero
        /// start must stay in step with whatever sends the commands.
        /// </summary>
        public enum UpdateType
        {
            SecondaryAttackHit = 0,
            SpecialAttackHit,
            LeftSpawnBullet,
            RightSpawnBullet,
            BeginSlap,
            EndSlap
        }

        public Rigidbody rigid;

        [Header("Secondary Effect")]
        public DamageArea secondaryAttackDamageArea;
        public DamageReceiver secondaryAttackDmgReceiver;

        [Header("Special Effect")]
        public DamageArea specialAttackDamageArea;

        [Header("Projectiles")]
        public ObjectPool upgradedBulletsPool;
        public ObjectPool bulletPool;
        public ObjectPool flakPool;
        public GameFxAssetReference projectile;
        public GameFxAssetReference upgradedProjectile;
        public GameFxAssetReference flak;
        public GameFxAssetReference ballistic;
        public GameFxAssetReference ballisticHit;

        [Header("Actors")]
        public GameObject explodingMinionsSpawnerPrefab;
        public GameObject meleeMinionsSpawnerPrefab;
        private MinionSpawner _explodingMinionsSpawner;
        private MinionSpawner _meleeMinionsSpawner;
        
        private Transform _transform;
        /// <summary>
        /// Holds the secondary hit box in the boss's ground plane: x is the sideways offset and y
        /// is the forward offset, taken from the collider's z axis.
        /// </summary>
        private Rect _secondaryDamageBounds;
        private SphereCollider _specialAttackCollider;
        private BossWeaponParams_Bread _config;
        /// <summary>
        /// Allocated once and overwritten in place on every bullet launch.
        /// </summary>
        private AvatarItemEffect.EventData _damageTelegraphEventData = new AvatarItemEffect.EventData(1, 4);
        /// <summary>
        /// Brute spawning is allowed once Time.time exceeds the cooldown plus this value.
        /// </summary>
        private float _lastBruteSpawnTime = -1;

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            _config = GetCurrentWeaponParams() as BossWeaponParams_Bread;

            //Secondary Effect
            secondaryAttackDmgReceiver.OwnerId = owner.player.Id;
            secondaryAttackDmgReceiver.TeamId = owner.player.character.RoomPlayer.TeamId;
            // The owner's damage and modifier handling is subscribed here and unsubscribed in
            // OnDestroy.
            secondaryAttackDmgReceiver.OnDamageReceivedCallback += _ownerState.ReceiveDamage;
            secondaryAttackDmgReceiver.OnModifierAddedCallback += _ownerState.ModifierStack.AddModifier;

            specialAttackDamageArea.Owner = owner.player.Id;
            specialAttackDamageArea.TeamId = owner.player.character.RoomPlayer.TeamId;
            specialAttackDamageArea.damageType = DamageType.RageAttack;
            // Both areas start inactive; the attack coroutines switch them on only for their
            // damage windows.
            specialAttackDamageArea.gameObject.SetActive(false);
            specialAttackDamageArea.damage = _config.rageDamage;
            specialAttackDamageArea.rage = 0;
            specialAttackDamageArea.throwHeroes = _config.rageMegaDamage;
            
            specialAttackDamageArea.DamageEvent += OnDamageEventAttack;

            secondaryAttackDamageArea.Owner = owner.player.Id;
            secondaryAttackDamageArea.TeamId = owner.player.character.RoomPlayer.TeamId;
            secondaryAttackDamageArea.damageType = DamageType.SecondaryAttack;
            secondaryAttackDamageArea.gameObject.SetActive(false);
            secondaryAttackDamageArea.damage = _config.splatDamage;
            secondaryAttackDamageArea.rage = _config.splatRage;
            secondaryAttackDamageArea.throwHeroes = _config.splatMegaDamage;
          
            secondaryAttackDamageArea.DamageEvent += OnDamageEventAttack;

            // The x bounds are symmetric around zero and ignore center.x. For example, size
            // (4,1,6) with center z 3 gives x from -2 to 2 and y from 0 to 6. Without a
            // BoxCollider the rect keeps its default values.
            BoxCollider boxCollider = secondaryAttackDamageArea.GetComponent<BoxCollider>();
            if (boxCollider)
            {
                _secondaryDamageBounds.xMin = -boxCollider.size.x / 2;
                _secondaryDamageBounds.xMax = boxCollider.size.x / 2;
                _secondaryDamageBounds.yMin = boxCollider.center.z - boxCollider.size.z / 2;
                _secondaryDamageBounds.yMax = boxCollider.center.z + boxCollider.size.z / 2;
            }

            _specialAttackCollider = specialAttackDamageArea.GetComponent<SphereCollider>();

            if (explodingMinionsSpawnerPrefab)
            {
                // Each spawner is instantiated as a child of this object, and its count limits
                // come from the config.
                GameObject go = Instantiate(explodingMinionsSpawnerPrefab, transform);
                _explodingMinionsSpawner = go.GetComponent<MinionSpawner>();
                _explodingMinionsSpawner.minionCount = _config.explodingMinionsCount;
                _explodingMinionsSpawner.owner = AvatarState.Id;
                _explodingMinionsSpawner.maxMinionCount = _config.maxExplodingMinionsCount;
            }

            if (meleeMinionsSpawnerPrefab)
            {
                GameObject go = Instantiate(meleeMinionsSpawnerPrefab, transform);
                _meleeMinionsSpawner = go.GetComponent<MinionSpawner>();
                _meleeMinionsSpawner.minionCount = _config.bruteMinionsCount;
                _meleeMinionsSpawner.owner = AvatarState.Id;
                _meleeMinionsSpawner.maxMinionCount = _config.maxBruteMinions;
            }

            // Cached last; GetDistanceToDamage reads it for the secondary attack.
            _transform = transform;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Removes every minion either spawner created, so none outlive the weapon.
            if (_explodingMinionsSpawner)
            {
                _explodingMinionsSpawner.RemoveAllMinions();
            }

            if (_meleeMinionsSpawner)
            {
                _meleeMinionsSpawner.RemoveAllMinions();
            }
        }

        //-------------------------------

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            base.EffectCommandHandler(data);
            // The base handler runs first. Ids outside the enum match no case and do nothing more
            // here.
            UpdateType updateType = (UpdateType)data.commandId;
            switch (updateType)
            {
                case UpdateType.SecondaryAttackHit:
                    {
                        // The payload is data[0] as grounded duration and data[1] equal to 1 for
                        // upgraded.
                        float duration = ((AvatarItem.EffectParamsEventData)data).data[0];
                        bool upgraded = ((AvatarItem.EffectParamsEventData)data).data[1] == 1;
                        StartCoroutine(_SecondaryAttackHit(duration, upgraded));
                        // Check Attack Achievement
                        _attackEventData.type = DamageType.SecondaryAttack;
                        GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    }
                    break;
                case UpdateType.SpecialAttackHit:
                    {
                        float duration = ((AvatarItem.EffectParamsEventData)data).data[0];
                        StartCoroutine(_SpecialAttackHit(duration));
                    }
                    break;
                case UpdateType.LeftSpawnBullet:
                // Left and right shots are handled the same way and differ only in the id written
                // into the telegraph.
                case UpdateType.RightSpawnBullet:
                    {
                        // The payload is data[0..2] for the spawn position, data[3..5] for the
                        // target and data[6] equal to 1 for upgraded.
                        Vector3 pos = new Vector3(((AvatarItem.EffectParamsEventData)data).data[0], ((AvatarItem.EffectParamsEventData)data).data[1], ((AvatarItem.EffectParamsEventData)data).data[2]);
                        Vector3 target = new Vector3(((AvatarItem.EffectParamsEventData)data).data[3], ((AvatarItem.EffectParamsEventData)data).data[4], ((AvatarItem.EffectParamsEventData)data).data[5]);
                        bool upgraded = ((AvatarItem.EffectParamsEventData)data).data[6] == 1;

                        // The aim point is raised by the bullet radius; with a radius of 0.5, a
                        // target at y 0 is aimed at y 0.5.
                        target += Vector3.up * _config.bulletRadius;

                        Vector3 dir = (target - pos).normalized;
                        LaunchBullet(pos, dir, _config.bulletDamage, _config.bulletRage, _config.bulletRadius, upgraded ? (int)upgradedProjectile : (int)projectile, _config.bulletSpeed, upgraded);
                        // damage Telegraph
                        _damageTelegraphEventData.ids[0] = (ushort)updateType;
                        _damageTelegraphEventData.data[0] = target.x;
                        _damageTelegraphEventData.data[1] = target.y;
                        _damageTelegraphEventData.data[2] = target.z;
                        // The telegraph carries the aim point in data[0..2] and the yaw of the
                        // shot direction in degrees in data[3].
                        _damageTelegraphEventData.data[3] = Quaternion.LookRotation(dir.WithY()).eulerAngles.y;
                        SendEffectEvent(c_ItemEffectEvent_DamageTelegraph, _damageTelegraphEventData);

                        // Check Attack Achievement
                        _attackEventData.type = DamageType.PrimaryAttack;
                        GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    }
                    break;
                case UpdateType.BeginSlap:
                    {
                        _ownerState.PlayerCollision.Execute((int)PlayerCollision_Bread.Command.BeginSlap);
                    }
                    break;
                case UpdateType.EndSlap:
                    {
                        _ownerState.PlayerCollision.Execute((int)PlayerCollision_Bread.Command.EndSlap);
                    }
                    break;
            }
        }

        private void LaunchBullet(Vector3 pos, Vector3 dir, int damage, int rage, float radius, int fx, float speed, bool isUpgraded)
        {
            // The flag rides in the trigger's customData so OnBulletHit can recover it.
            BossWeaponEffect_Bread.CrumbData data = new BossWeaponEffect_Bread.CrumbData() { upgraded = isUpgraded };

            WeaponBulletArea crmbArea = bulletPool.Get<WeaponBulletArea>();

            crmbArea.stopOnFirstHit = true;
            crmbArea.DamageTrigger.customData = data;
            crmbArea.DamageTrigger.damage = damage;
            crmbArea.DamageTrigger.rage = rage;
            crmbArea.DamageTrigger.damageType = DamageType.PrimaryAttack;
            crmbArea.Collider.radius = radius;
            crmbArea.DamageTrigger.DamageEvent += OnDamageEventAttack;
            crmbArea.Play(_ownerState.player, pos, dir * speed, OnBulletHit, fx);
        }
        
        private IEnumerator _SecondaryAttackHit(float groundedTime, bool upgraded)
        {
            if (_explodingMinionsSpawner)
            {
                _explodingMinionsSpawner.Activate(_ownerState.player, true);
            }

            // The cooldown is tested before the upgraded flag, and the timestamp is updated only
            // when brutes actually spawn; with a cooldown of 10 and a spawn at 20, the next spawn
            // is possible after 30.
            if (_lastBruteSpawnTime + _config.bruteMinionCooldown < Time.time)
            {
                if (upgraded && _meleeMinionsSpawner)
                {
                    _lastBruteSpawnTime = Time.time;
                    _meleeMinionsSpawner.Activate(_ownerState.player, true);
                }
            }

            // The damage area is enabled only for the first 0.2 s, while the receiver stays on for
            // the whole grounded time. With a grounded time of 1.5 s, that is 0.2 s of damage and
            // then 1.3 s more.
            float dmgTime = 0.2f;
            secondaryAttackDamageArea.gameObject.SetActive(true);
            secondaryAttackDamageArea.enabled = true;
            secondaryAttackDmgReceiver.enabled = true;
            yield return new WaitForSeconds(dmgTime);

            secondaryAttackDamageArea.enabled = false;
            yield return new WaitForSeconds(groundedTime - dmgTime);

            secondaryAttackDmgReceiver.enabled = false;
            secondaryAttackDamageArea.gameObject.SetActive(false);
            if (_explodingMinionsSpawner)
            {
                _explodingMinionsSpawner.Deactivate(_ownerState.player);
            }

            // The brute spawner is deactivated whenever the hit was upgraded, regardless of
            // whether the cooldown let it activate.
            if (upgraded && _meleeMinionsSpawner)
            {
                _meleeMinionsSpawner.Deactivate(_ownerState.player);
            }
        }

        private IEnumerator _SpecialAttackHit(float groundedTime)
        {
            float dmgTime = 0.2f;
            // The rage start and end events bracket the 0.2 s window in which the area is active.
            GameManagers.Events.Trigger("RageAbilityStart", _actionData);
            // Check Attack Achievement
            _attackEventData.type = DamageType.RageAttack;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

            specialAttackDamageArea.gameObject.SetActive(true);

            yield return new WaitForSeconds(dmgTime);

            specialAttackDamageArea.gameObject.SetActive(false);
            GameManagers.Events.Trigger("RageAbilityEnd", _actionData);
        }

        private void OnBulletHit(DamageTrigger.CollisionData data)
        {
            // Bullets launched by LaunchBullet always carry a CrumbData, which is read back here
            // to pick upgraded or normal values.
            CrumbData typedData = data as CrumbData;

            int damage = (data as CrumbData).upgraded ? _config.upgradedFlakDamage : _config.flakDamage;
            int rage = typedData.upgraded ? _config.upgradedFlakRage : _config.flakRage;
            float radius = _config.flakRadius;
            // Flak radius and its 0.2 s duration are the same for both variants; only damage and
            // rage depend on the flag.
            float duration = 0.2f;

            WeaponFlakArea flakArea = flakPool.Get<WeaponFlakArea>();
            flakArea.Setup(_ownerState, data.collisionPoint, damage, DamageType.PrimaryAttack, rage, radius, duration, (int)flak, OnDamageEventFlak);

            if (typedData.upgraded)
            {
                for (int i = 0; i < _config.upgradedBallisticsCount; i++)
                {
                    // One random value drives both spread distance and launch speed, so farther
                    // targets get faster launches. With a spread of 2 to 6 and t of 0.5, the
                    // target lands 4 units away.
                    float normalizedT = Random.value;
                    Vector3 pos = data.collisionPoint;
                    Vector3 target = pos + Random.insideUnitSphere.WithY().normalized * Mathf.Lerp(_config.upgradedBallisticsSpreadMin, _config.upgradedBallisticsSpreadMax, normalizedT);

                    Projectile ballisticProjectile = upgradedBulletsPool.Get<Projectile>();
                    ballisticProjectile.stopOnFirstHit = true;
                    ballisticProjectile.DamageTrigger.damage = _config.upgradedBallisticsDamage;
                    ballisticProjectile.DamageTrigger.rage = _config.upgradedBallisticsRage;
                    ballisticProjectile.DamageTrigger.damageType = DamageType.PrimaryAttack;
                    ballisticProjectile.DamageTrigger.DamageEvent += OnDamageEventAttack;
                    ballisticProjectile.DamageTrigger.HostilityActivationDelay = 0.5f;
                    ballisticProjectile.GetComponent<SphereCollider>().radius = _config.upgradedBallisticsRadius;

                    Vector3[] bezier = new Vector3[3];
                    // The start is lifted by twice the projectile radius above the hit point.
                    bezier[0] = pos+Vector3.up * _config.upgradedBallisticsRadius*2;
                    // Fills bezier[1] and bezier[2].x from the start, speed, target and height;
                    // the other components of bezier[2] stay zero.
                    MotionMath.GetBallisticArc(bezier[0],Mathf.Lerp(_config.upgradedBallisticsSpeedMin, _config.upgradedBallisticsSpeedMax, normalizedT), target, _config.upgradedBallisticsHeight, out bezier[1], out bezier[2].x);
                    
                    ballisticProjectile.Play(_ownerState.player, bezier, null, (int)ballistic, (int)ballisticHit);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Mirrors the subscriptions made in Setup.
            secondaryAttackDmgReceiver.OnDamageReceivedCallback -= _ownerState.ReceiveDamage;
            secondaryAttackDmgReceiver.OnModifierAddedCallback -= _ownerState.ModifierStack.AddModifier;
        }

        /// <summary>
        /// Extends the collision data so the upgraded flag travels with a pooled bullet.
        /// </summary>
        private class CrumbData : DamageTrigger.CollisionData
        {
            public bool upgraded;
        }

        /// <summary>
        /// Plays the hit effect only for real damage against a valid receiver. The effect is placed
        /// at the point on the receiver's first collider closest to the trigger, or at the
        /// receiver's position when it has no player collision. Damage numbers are attached only
        /// when the owner isn't a bot, and the event is always passed on to OnDamageEvent.
        /// </summary>
        public bool OnDamageEventAttack(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            if (damageTrigger != null && damageReceiver != null && damageDealt > 0)
            {
                int fxId;
                GameFxManager.PlayFxData dataPlay = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[1]);
                dataPlay.data[0] = (damageReceiver.playerCollision != null) ? damageReceiver.playerCollision.Colliders[0].ClosestPoint(damageTrigger.transform.position) : damageReceiver.transform.position;
                
                if(!_ownerState.player.character.RoomPlayer.IsBot())
                    dataPlay.dmgData = new GameFxManager.DamageFxData{ dmgType = (int)damageTrigger.damageType, damage = damageTrigger.damage };
                
                GameManagers.Fx.Play(FxTarget.Everyone, (int)ballisticHit, dataPlay, out fxId);
            }

            return OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }


        public bool OnDamageEventFlak(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            if (damageTrigger != null && damageReceiver != null && damageDealt > 0)
            {
                int fxId;
                GameFxManager.PlayFxData dataPlay = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[1]);
                // Flak hits place the effect 4 units above the receiver instead of at a collider
                // point.
                dataPlay.data[0] = damageReceiver.transform.position + Vector3.up * 4;
                
                if(!_ownerState.player.character.RoomPlayer.IsBot())
                    dataPlay.dmgData = new GameFxManager.DamageFxData { dmgType = (int)damageTrigger.damageType, damage = damageTrigger.damage };
                
                GameManagers.Fx.Play(FxTarget.Everyone, (int)ballisticHit, dataPlay, out fxId);
            }

            return OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }

        public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            switch(damageType)
            {
                case DamageType.PrimaryAttack:
                    // Returns distance minus the flak radius, floored at 0; a target 10 away with
                    // a flak radius of 3 gives 7.
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(targetPos, pos) - _config.flakRadius, 0);
                case DamageType.SecondaryAttack:
                    Vector3 deltaPosition;
                    VectorMath.V3Sub(pos, _transform.position, out deltaPosition);
                    // Projects the offset onto the boss's forward and right axes to get local
                    // coordinates that compare with the cached rect.
                    float dot = VectorMath.V3Dot(deltaPosition, _transform.forward);
                    float cross = VectorMath.V3Dot(deltaPosition, _transform.right);
                    if(dot > _secondaryDamageBounds.yMin && dot < _secondaryDamageBounds.yMax && cross > _secondaryDamageBounds.xMin && cross < _secondaryDamageBounds.xMax)
                    {
                        return 0;
                    }
                    else
                    {
                        // Returns the larger per-axis overshoot. With y from 0 to 6, x from -2 to
                        // 2, dot 9 and cross 1, that is max(6-3, 1-2) = 3.
                        return Mathf.Max(Mathf.Abs(dot - _secondaryDamageBounds.center.y) - _secondaryDamageBounds.height / 2, Mathf.Abs(cross - _secondaryDamageBounds.center.x) - _secondaryDamageBounds.width / 2);
                    }
                case DamageType.RageAttack:
                    Vector3 targetWithColliderCenter;
                    // The collider center is added to the target without rotation, then the sphere
                    // radius is subtracted and the result floored at 0.
                    VectorMath.V3Add(targetPos, _specialAttackCollider.center, out targetWithColliderCenter);
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(targetWithColliderCenter, pos) - _specialAttackCollider.radius, 0);
                // Other damage types always report zero distance.
                default:
                    return 0;
            }
        }
    }
}
