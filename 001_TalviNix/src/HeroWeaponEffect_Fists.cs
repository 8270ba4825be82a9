/*
 * Runs two heavy fist attacks chosen by command id in EffectCommandHandler: a ground stomp and a
 * boulder throw. Any other command goes to the base melee handler. Setup must run first, because
 * it caches the fist tuning and ties the stomp area to the owner, the team and this class's
 * handlers. A stomp aims the area, turns it on for one physics step and plays stomp fx. A thrown
 * boulder flies a ballistic arc and deals no damage itself. On impact a pooled flak area deals the
 * real damage, and it shares _OnDamageCollision for its hit fx.
 */
using System.Collections;
using UnityEngine;
using TalviNix;

namespace TalviNix
{
    public class HeroWeaponEffect_Fists : HeroWeaponEffect_Melee
    {
        /// <summary>
        /// Both Req ids are incoming commands handled below. The Fx id is sent back as an effect
        /// event after a throw.
        /// </summary>
        public const ushort c_boulderThrowFx = 60;
        public const ushort c_boulderThrowReq = 61;
        public const ushort c_stompReq = 62;
        [Space]
        public DamageArea    stompArea;
        public ObjectPool    bouldersPool;
        public ObjectPool    bouldersFlakPool;
        /// <summary>
        /// Set in Setup. Stomps, throws and impacts read their damage, crit, fx and boulder tuning
        /// from here.
        /// </summary>
        private HeroWeaponParams_Fist _fistParams;

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            _fistParams = _parameters as HeroWeaponParams_Fist;

            stompArea.Owner            = _ownerState.Id;
            stompArea.TeamId           = _ownerState.player.character.RoomPlayer.TeamId;
            stompArea.OwnerAvatarState = _ownerState;
            stompArea.DamageEvent += OnDamageEvent;
            stompArea.CollisionEvent += _OnDamageCollision;
            // The stomp area stays inactive except for the single physics step enabled by
            // _StompCollisionRoutine.
            stompArea.gameObject.SetActive(false);
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
        {
            switch (eventData.commandId)
            {
                case c_boulderThrowReq:
                {
                    var request = eventData as AvatarItem.EffectParamsEventData;

                    // The payload is six floats: indices 0 to 2 are the launch origin and 3 to 5
                    // are the landing target.
                    var origin = new Vector3(request.data[0], request.data[1], request.data[2]);
                    var target = new Vector3(request.data[3], request.data[4], request.data[5]);

                    _ThrowBoulder(origin, target);

                    SendEffectEvent(c_boulderThrowFx);
                } break;

                case c_stompReq:
                {
                    var request = eventData as AvatarItem.EffectParamsEventData;

                    // A stomp only needs a ground direction, sent as two floats and mapped onto
                    // the XZ plane by _Stomp.
                    var target = new Vector2(request.data[0], request.data[1]);

                    _Stomp(target);
                } break;

                default:
                {
                    base.EffectCommandHandler(eventData);
                } break;
            }
        }

        private void _Stomp(Vector2 pos)
        {
            // Damage is recomputed for each stomp and truncated to int, for example 40 heavy
            // damage times a 1.25 multiplier gives 50. Crit is rolled separately: if Random.value
            // falls below critChance, the whole hit is scaled by critDamage.
            stompArea.damage           = (int)(_fistParams.attackDamageHeavy * _GetDamageMultiplierAbsolute());
            stompArea.damageMultiplier = Random.value < _fistParams.critChance ? _fistParams.critDamage : 1f;

            Vector3 target = Vector3.one;
            pos.ToXZ(ref target);
            // The target is put at the hero's height, so the look direction is horizontal and the
            // area turns only around the up axis.
            target             = target.WithY(transform.position.y);
            stompArea.transform.SetPositionAndRotation(transform.position, Quaternion.LookRotation(target - transform.position, Vector3.up));

             // Damage is applied through the one-step activation in the coroutine, while the fx
             // and hit event go out at once.
             StartCoroutine(_StompCollisionRoutine());
             GameManagers.Fx.Play(FxTarget.Everyone, (int)_fistParams.stompFx,
                new GameFxManager.PlayFxData(_ownerState.Id,
                             new Vector3[] { target }),
                out _);

            SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_Hit);
        }

        private void _ThrowBoulder(Vector3 origin, Vector3 target)
        {
            Vector3[] points = new Vector3[3];
            points[0] = origin;

            // The arc rises more with distance. For example, with distances 2 to 10, arches 1 to 3
            // and an XZ distance of 6, InverseLerp gives 0.5, the lerp gives 2 and extraHeight is
            // 2.01. InverseLerp clamps, so distances outside the range use the min or max arch.
            float extraHeight      = .01f + Mathf.Lerp(_fistParams.boulderArchMin, _fistParams.boulderArchMax, Mathf.InverseLerp(_fistParams.boulderMinDistance, _fistParams.boulderMaxDistance, VectorMath.V3DeltaMagnitudeXZ(target, origin)));
            // The apex sits extraHeight above the higher end. The call fills points[1] and only
            // the x component of points[2], and Play receives the array as filled.
            MotionMath.GetBallisticArc(origin, _fistParams.boulderSpeed, target, Mathf.Max(origin.y, target.y) + extraHeight, out points[1], out points[2].x);

            var        projectile           = bouldersPool.Get<Projectile>();
            // The boulder carries zero damage; requireDamageToCollide is off so it still registers
            // hits, and the real damage comes from the flak area spawned in _OnBoulderCollision.
            projectile.DamageTrigger.damage            = 0;
            projectile.DamageTrigger.TeamId            = _ownerState.player.character.RoomPlayer.TeamId;
            projectile.DamageTrigger.OwnerAvatarState  = _ownerState;
            projectile.DamageTrigger.Owner             = _ownerState.Id;
            projectile.DamageTrigger.requireDamageToCollide = false;
            projectile.DamageTrigger.floorAlwaysValid       = true;
            projectile.stopOnFirstHit                       = true;
            projectile.Play(_ownerState, points, _OnBoulderCollision, (int)_fistParams.boulderProjectile);

            // Reports the throw as a heavy attack attempt, using the projectile's damage type.
            _attackEventData.type = projectile.DamageTrigger.damageType;
            _attackEventData.heavy = true;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
        }

        private void _OnDamageCollision(DamageTrigger.CollisionData collisionData)
        {
            // Hit fx play only when every reference is present, the receiver is unshielded, and
            // the trigger's priority reaches the receiver's minimum.
            if (collisionData.collider != null &&
                collisionData.trigger  != null && 
                collisionData.receiver != null && 
                !collisionData.receiver.IsShielded && 
                collisionData.receiver.minimumPriority <= collisionData.trigger.priority)
            {
                var dmgFxData = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[2]);
                dmgFxData.data[0] = collisionData.collisionPoint;
                // The second fx point is a unit direction from the hit point back toward the hero.
                dmgFxData.data[1] = (transform.position - collisionData.collisionPoint).normalized;
                // Damage numbers are attached only for human owners. The shown value is damage
                // times multiplier, rounded: 50 times 1.5 shows 75.
                if (!_ownerState.player.character.RoomPlayer.IsBot())
                {
                    dmgFxData.dmgData = new GameFxManager.DamageFxData
                    {
                        dmgType = (int)collisionData.trigger.damageType,
                        damage = Mathf.RoundToInt(collisionData.trigger.damage * collisionData.trigger.damageMultiplier),
                    };
                }
                GameManagers.Fx.Play(FxTarget.Everyone, (int)_fistParams.boulderProjectileHitFx, dmgFxData, out int _);
            }
        }

        private void _OnBoulderCollision(DamageTrigger.CollisionData collisionData)
        {
            // The hit event needs a real hit, but the flak area below is spawned on any collision
            // the projectile reports.
            if (collisionData.trigger.Hit)
            {
                SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_Hit);
            }

            var flakArea = bouldersFlakPool.Get<WeaponFlakArea>();
            flakArea.DamageArea.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            flakArea.DamageArea.OwnerAvatarState = _ownerState;
            flakArea.DamageArea.Owner = _ownerState.Id;
            flakArea.DamageArea.CollisionEvent += _OnDamageCollision;
            flakArea.customFxScale = true;

            flakArea.DamageArea.throwHeroes = true;
            // Flak damage is boulderDamage times the damage multiplier times a crit factor rolled
            // per impact, truncated to int. Rage is scaled by the rage-gain multiplier the same
            // way. The area is centred where the projectile's trigger ended up.
            flakArea.Setup(_ownerState, collisionData.trigger.transform.position,
                           (int)(_fistParams.boulderDamage * _GetDamageMultiplierAbsolute() * (Random.value < _fistParams.critChance ? _fistParams.critDamage : 1f)),
                           DamageType.CriticalAttack,
                           (int)(_fistParams.boulderRage * _GetRageGainMultiplierAbsolute()),
                           _fistParams.boulderRadius,
                           .1f,
                           (int)_fistParams.boulderProjectileFloorHitFx,
                           OnDamageEvent);
        }

        /// <summary>
        /// The area is on for exactly one wait for the next fixed update, so its colliders get one
        /// physics pass.
        /// </summary>
        private IEnumerator _StompCollisionRoutine()
        {
            stompArea.gameObject.SetActive(true);
            yield return new WaitForFixedUpdate();
            stompArea.gameObject.SetActive(false);
        }
    }
}
