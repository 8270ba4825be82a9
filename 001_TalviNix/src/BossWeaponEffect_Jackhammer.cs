/*
 * Runs a boss jackhammer weapon by turning numbered effect commands into damage. Setup reads the
 * weapon's parameter block and configures three damage triggers that start inactive: melee, a
 * special hit and a special damage-over-time. EffectCommandHandler then arms or disarms those
 * triggers, fires pooled ranged bullets and relays telegraph data, reading each command's payload
 * as floats and ids. OnMeleeDamage shows damage numbers for the melee and special triggers, and
 * OnBulletHit plays hit effects and ends a bullet when it strikes the environment.
 * GetDistanceToDamage gives how far a point lies outside the ranged or melee damage shape.
 */
using System;
using System.Collections;
using Bolt;
using UnityEngine;

namespace TalviNix
{
    public class BossWeaponEffect_Jackhammer : BossWeaponEffect
    {
        /// <summary>
        /// Cast from data.commandId in EffectCommandHandler, so the order of these members fixes
        /// the command numbers.
        /// </summary>
        public enum UpdateType
        {
            RangedAttackHit,
            MeleeAttackHit,
            SpecialAttackStart,
            SpecialAttackEnd,
            AttackTelegraph
        }

        public DamageTrigger meleeAttackDmgTrigger;
        public ObjectPool rangedAttackBullets;
        public DamageTrigger specialAttackDmgTrigger;
        public DamageTrigger specialAttackDotTrigger;

        /// <summary>
        /// The running melee activation routine. It is kept so a new melee command can cancel a
        /// window that is still open.
        /// </summary>
        protected Coroutine _meleeRoutine;

        /// <summary>
        /// Scratch vector reused by GetDistanceToDamage through the VectorMath out-calls.
        /// </summary>
        private Vector3 _v1 = Vector3.zero;
        private SphereCollider _meleeCollider;
        private Transform _transform;
        /// <summary>
        /// Reused for every AttackTelegraph command, which overwrites ids[0] and data[0..3] before
        /// sending it.
        /// </summary>
        private AvatarItemEffect.EventData _damageTelegraphEventData = new AvatarItemEffect.EventData(1,4);

        protected BossWeaponParams_Jackhammer _config;

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            // Every handler below reads _config, so a parameter block of another type leaves it
            // null and EffectCommandHandler logs an error and ignores commands.
            _config = GetCurrentWeaponParams() as BossWeaponParams_Jackhammer;
            
            //NORMAL MELEE ATTACK
            meleeAttackDmgTrigger.Owner = owner.Id;
            meleeAttackDmgTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            meleeAttackDmgTrigger.OwnerAvatarState = _ownerState;
            meleeAttackDmgTrigger.gameObject.SetActive(false);
            meleeAttackDmgTrigger.damage = (int)_config.meleeDamage;
            meleeAttackDmgTrigger.rage = (int)_config.meleeRage;
            meleeAttackDmgTrigger.damageType = DamageType.SecondaryAttack;
            // Melee hits go to both the base damage handler and OnMeleeDamage, which shows damage
            // numbers.
            meleeAttackDmgTrigger.DamageEvent += OnDamageEvent;
            meleeAttackDmgTrigger.DamageEvent += OnMeleeDamage;
            
            //SPECIAL ATTACK
            specialAttackDmgTrigger.Owner = owner.Id;
            specialAttackDmgTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            specialAttackDmgTrigger.OwnerAvatarState = _ownerState;
            specialAttackDmgTrigger.gameObject.SetActive(false);
            specialAttackDmgTrigger.damage = (int)_config.specialHitDamage;
            specialAttackDmgTrigger.rage = 0;
            // Only this trigger reports raw collisions, through OnSpecialHit. The damage-over-time
            // trigger below raises damage events only.
            specialAttackDmgTrigger.CollisionEvent += OnSpecialHit;
            specialAttackDmgTrigger.damageType = DamageType.RageAttack;
            specialAttackDmgTrigger.DamageEvent += OnMeleeDamage;

            specialAttackDotTrigger.Owner = owner.Id;
            specialAttackDotTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            specialAttackDotTrigger.OwnerAvatarState = _ownerState;
            specialAttackDotTrigger.gameObject.SetActive(false);
            specialAttackDotTrigger.damage = (int)_config.specialHitDamage;
            specialAttackDotTrigger.rage = 0;
            specialAttackDotTrigger.damageType = DamageType.RageAttack;
            specialAttackDotTrigger.DamageEvent += OnMeleeDamage;
            
            _transform = transform;
            // Cached for GetDistanceToDamage, which measures melee reach from this sphere's center
            // and radius.
            _meleeCollider = meleeAttackDmgTrigger.GetComponent<SphereCollider>();
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            base.EffectCommandHandler(data);
            if (_config == null)
            {
                Debug.LogErrorFormat("Weapon effect parameters not initialized for {0}!", name);
                return;
            }

            BossWeaponParams_Jackhammer p = _config;

            // Each case casts data to EffectParamsEventData and reads fixed slots, so the sender
            // must fill these slots in this order.
            switch ((UpdateType)data.commandId)
            {
                case UpdateType.MeleeAttackHit:
                {
                    // Slot 0 is how long the melee trigger stays active. Slot 1 equal to 1 selects
                    // the upgraded damage.
                    float time = ((AvatarItem.EffectParamsEventData)data).data[0];
                    bool upgrade = ((AvatarItem.EffectParamsEventData)data).data[1] == 1;
                    meleeAttackDmgTrigger.damage = (int) (upgrade ? p.upgradedMeleeDamage : p.meleeDamage);

                    // Restarting ends the earlier window without its deactivation step. The new
                    // routine activates the trigger again and times a fresh window, so with time
                    // 0.3 the trigger stays active 0.3 s after the latest command.
                    if (_meleeRoutine != null)
                    {
                        StopCoroutine(_meleeRoutine);
                    }
                    _meleeRoutine = StartCoroutine(_MeleeAttackRoutine(time));
                    
                    _attackEventData.type = DamageType.SecondaryAttack;
                    GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    
                    break;
                }
                
                case UpdateType.RangedAttackHit:
                {
                    // Slots 0 to 2 give the launch point, 3 to 5 the direction, 6 the upgrade
                    // flag. ids[0] and ids[1] are the flight and hit effect ids.
                    Vector3 pos = new Vector3(
                        ((AvatarItem.EffectParamsEventData) data).data[0],
                        ((AvatarItem.EffectParamsEventData) data).data[1],
                        ((AvatarItem.EffectParamsEventData) data).data[2]);
                    
                    Vector3 dir = new Vector3(
                        ((AvatarItem.EffectParamsEventData) data).data[3],
                        ((AvatarItem.EffectParamsEventData) data).data[4],
                        ((AvatarItem.EffectParamsEventData) data).data[5]);
                    
                    bool upgrade = ((AvatarItem.EffectParamsEventData) data).data[6] == 1;
                    
                    int fxId = ((AvatarItem.EffectParamsEventData) data).ids[0];
                    int hitFxId = ((AvatarItem.EffectParamsEventData) data).ids[1]; 
                    
                    // Velocity is the direction scaled by rangedFxVelocity, so a unit direction
                    // gives a speed of exactly that value.
                    RangedAttackBullet(upgrade, pos, dir * p.rangedFxVelocity, fxId, hitFxId, p);

                    // An upgraded shot adds two more bullets turned about the world Y axis. With
                    // upgradedRangedAngle 15 the three bullets leave at -15, 0 and +15 degrees.
                    if (upgrade)
                    {
                        RangedAttackBullet(upgrade, pos, Quaternion.AngleAxis( p.upgradedRangedAngle, Vector3.up) * dir * p.rangedFxVelocity, fxId, hitFxId, p);
                        RangedAttackBullet(upgrade, pos, Quaternion.AngleAxis(-p.upgradedRangedAngle, Vector3.up) * dir * p.rangedFxVelocity, fxId, hitFxId, p);
                    }
                    
                    _attackEventData.type = DamageType.PrimaryAttack;
                    GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    
                    break;
                }
                
                case UpdateType.SpecialAttackStart:
                {
                    _attackEventData.type = DamageType.RageAttack;
                    GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    
                    GameManagers.Events.Trigger("RageAbilityStart", _actionData);
                    
                    // Both special triggers stay active until a SpecialAttackEnd command arrives.
                    specialAttackDmgTrigger.gameObject.SetActive(true);
                    specialAttackDotTrigger.gameObject.SetActive(true);
                    break;
                }
                
                case UpdateType.SpecialAttackEnd:
                {
                    GameManagers.Events.Trigger("RageAbilityEnd", _actionData);
                    
                    specialAttackDmgTrigger.gameObject.SetActive(false);
                    specialAttackDotTrigger.gameObject.SetActive(false);
                    break;
                }
                
                case UpdateType.AttackTelegraph:
                {
                    // This cast uses as, unlike the other cases.
                    AvatarItem.EffectParamsEventData ed = data as AvatarItem.EffectParamsEventData;
                    _damageTelegraphEventData.ids[0] = ed.ids[0];
                    _damageTelegraphEventData.data[0] = ed.data[0];
                    _damageTelegraphEventData.data[1] = ed.data[1];
                    _damageTelegraphEventData.data[2] = ed.data[2];
                    _damageTelegraphEventData.data[3] = ed.data[3];
                    SendEffectEvent(c_ItemEffectEvent_DamageTelegraph, _damageTelegraphEventData);
                    break;
                }
            }
        }
        
        //Bullet effects
        private class CollisionData : DamageTrigger.CollisionData
        {
            public WeaponBulletArea bulletArea;
            public int hitFx;
        }
 
        /// <summary>
        /// Takes a bullet from the pool and configures its damage, lifetime and width before Play
        /// launches it. The upgraded flag selects upgraded damage and rage, and p supplies the
        /// lifetime.
        /// </summary>
        private void RangedAttackBullet(bool upgraded, Vector3 startPos, Vector3 velocity, int fx, int hitFx, BossWeaponParams_Jackhammer p)
        {
            float aliveTime = p.rangedFxMaxAliveTime;
            float damage = upgraded ? p.upgradedRangedDamage : p.rangedDamage;
            float rage = upgraded ? p.upgradedRangedRage : p.rangedRage;

            WeaponBulletArea bullet = rangedAttackBullets.Get<WeaponBulletArea>();
            bullet.maxAlivetime = aliveTime;
            // Bullets pass through targets. OnBulletHit stops them on environment and hard-wall
            // layers only.
            bullet.stopOnFirstHit = false;

            CollisionData cd = new CollisionData();
            cd.hitFx = hitFx;
            cd.bulletArea = bullet;

            bullet.DamageTrigger.damage = (int) damage;
            bullet.DamageTrigger.rage = (int) rage;
            bullet.DamageTrigger.damageType = DamageType.PrimaryAttack;
            bullet.DamageTrigger.customData = cd;

            bullet.DamageTrigger.DamageEvent += OnDamageEvent;

            Collider c = bullet.Collider;
            if (c)
            {
                CapsuleCollider cc = c as CapsuleCollider;
                if (cc)
                {
                    // The capsule radius is half of rangedWidth, the same half-width
                    // GetDistanceToDamage subtracts. A width of 2 gives radius 1.
                    cc.radius = _config.rangedWidth / 2;
                }
            }
            
            bullet.Play(_ownerState.player, startPos, velocity, OnBulletHit, fx, hitFx);
        }
        
        /// <summary>
        /// Called for each collision of a bullet. It stops the bullet only on environment or
        /// hard-wall layers, but plays the hit effect at the contact point on every hit.
        /// </summary>
        private void OnBulletHit(DamageTrigger.CollisionData data)
        {
            CollisionData d = data as CollisionData;
            
            if (data.collider.gameObject.layer == PhysicsUtils.c_layer_Environment ||
                data.collider.gameObject.layer == PhysicsUtils.c_layer_HardWalls)
            {
                d.bulletArea.Stop();
                
            }
            GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, d.hitFx, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[]{d.collisionPoint}));
        }

        /// <summary>
        /// Shows a damage number on the owner's controller only when the owner is not a bot, the
        /// receiver has a valid owner id and some damage was dealt. The number shown is the
        /// trigger's configured damage. Returns false in every case.
        /// </summary>
        public bool OnMeleeDamage(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            //play damage numbers
            if (!_ownerState.player.character.RoomPlayer.IsBot() && 
                damageReceiver.OwnerId != EntityId.Invalid &&
                damageDealt > 0)
            {
                GameFxManager.PlayFxData playFxData = new GameFxManager.PlayFxData(_ownerState.Id, null, null, new GameFxManager.DamageFxData());
                playFxData.dmgData.dmgType = (int)damageTrigger.damageType;
                playFxData.dmgData.damage = damageTrigger.damage;
                playFxData.targetId = (int)damageReceiver.OwnerId.Value;
                
                int uniqueId;
                GameManagers.Fx.PlayOnController(_ownerState, GameManagers.Fx.damageNumbers, playFxData, out uniqueId);
            }
            return false;
        }

        /// <summary>
        /// Keeps the melee trigger active for time seconds, then deactivates it.
        /// </summary>
        private IEnumerator _MeleeAttackRoutine(float time)
        {
            meleeAttackDmgTrigger.gameObject.SetActive(true);
            yield return new WaitForSeconds(time);
            meleeAttackDmgTrigger.gameObject.SetActive(false);
        }

        /// <summary>
        /// Raised only for collisions of the main special trigger, and sends the hit effect event
        /// without data.
        /// </summary>
        private void OnSpecialHit(DamageTrigger.CollisionData data)
        {
            SendEffectEvent(c_ItemEffectEvent_Hit, null);
        }

        /// <summary>
        /// Returns 0 when pos is inside the damage shape and float.MaxValue for damage types other
        /// than PrimaryAttack and SecondaryAttack.
        /// </summary>
        public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            switch (damageType)
            {
                case DamageType.PrimaryAttack:
                    VectorMath.V3Sub(pos, _transform.position, out _v1);
                    // A point behind the owner gets its plain distance to the owner, because the
                    // ray below only reaches forward.
                    if (VectorMath.V3Dot(_v1, transform.forward) < 0)
                    {
                        return _v1.magnitude;
                    }
                    
                    VectorMath.V3Sub(targetPos, _transform.position, out _v1);
                    _v1.Normalize();

                    // Distance from pos to the ray from the owner toward targetPos, minus half the
                    // ranged width and floored at 0. With width 2, a point 3 units off the ray
                    // gives 2.
                    return Mathf.Max(VectorMath.V3DistanceToRay(_transform.position, _v1, pos) - _config.rangedWidth/2, 0);

                
                case DamageType.SecondaryAttack:
                    VectorMath.V3Add(_transform.position, _meleeCollider.center, out _v1);
                    // Distance to the melee sphere's world center minus its radius. With radius
                    // 1.5, a point 4 units from the center gives 2.5, and a point inside gives 0.
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(_v1, pos) - _meleeCollider.radius, 0);
            }
            
            return float.MaxValue;
        }
    }
}
