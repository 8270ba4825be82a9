/*
 * Extends the melee weapon effect with a throwable hook. A c_hookThrow command carries an x/z
 * direction: the effect takes a projectile from the pool, arms its damage trigger from the axe
 * parameters, plays it, registers it by trigger and answers with c_hookThrowResponse. A
 * c_hookCancel command stops every registered hook. While a hook is in flight, a damaging hit on a
 * viable target or a collision with a layer in nonEntityHookCollisionMask sends c_hookThrowHit and
 * stops that hook, and the end-of-life callback removes it from the registry. FillHookMotionData
 * is static, so the four-vector motion layout can also be built without an instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class HeroWeaponEffect_Axe : HeroWeaponEffect_Melee
    {
        protected class HookCollisionData : DamageTrigger.CollisionData
        { 
            public int hitFx;
        }

        /// <summary>
        /// World height that the throw start position is set to before the direction offset is
        /// added in _ThrowHook.
        /// </summary>
        public float hookThrowHeight = 10;

        /// <summary>
        /// Effect command and event ids handled here; any other command id falls through to the
        /// base melee handler.
        /// </summary>
        public const ushort c_hookThrow = 30;
        public const ushort c_hookThrowResponse = 31;
        public const ushort c_hookThrowHit = 32;
        public const ushort c_hookCancel = 33;

        [Space]
        public LayerMask nonEntityHookCollisionMask;
        public ObjectPool hooksPool;

        private HeroWeaponParams_Axe _axeParams;
        /// <summary>
        /// Live hooks keyed by their damage trigger, so damage and collision callbacks, which only
        /// receive the trigger, can find the projectile; filled on throw and emptied by
        /// _OnHookEndOfLife.
        /// </summary>
        private Dictionary<DamageTrigger, Projectile> _hookProjectiles;
        /// <summary>
        /// Reusable scratch list for c_hookCancel, allocated on the first cancel and cleared on
        /// later ones.
        /// </summary>
        private List<Projectile> _stopProjectiles;
        /// <summary>
        /// Shared by every c_hookThrowHit send; its value is overwritten before each one.
        /// </summary>
        private Vector3EventData _hookHitEventData = new Vector3EventData(Vector3.one);

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            _hookProjectiles = new Dictionary<DamageTrigger, Projectile>();
            // _parameters is filled by the base Setup, so this cast must come after it; the `as`
            // cast yields null if the parameters are not axe parameters.
            _axeParams = _parameters as HeroWeaponParams_Axe;
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
        {
            switch (eventData.commandId)
            {
                case c_hookThrow:
                    var dataVec3 = eventData as AvatarItem.EffectParamsEventData;
                    if (dataVec3 == null)
                        break;

                    // data[0] and data[1] are the x and z of the throw direction; y is forced to
                    // 0, so the throw is horizontal.
                    Vector3 throwDir = new Vector3(dataVec3.data[0], 0f, dataVec3.data[1]);
                    var hook = _ThrowHook(throwDir);
                    // Dictionary.Add throws if a hook with the same trigger is already registered.
                    _hookProjectiles.Add(hook.DamageTrigger, hook);

                    // Echoes back the exact direction the hook was thrown along.
                    SendEffectEvent(c_hookThrowResponse, new Vector3EventData(throwDir));
                    break;

                case c_hookCancel:

                    if (_stopProjectiles == null)
                    {
                        _stopProjectiles = new List<Projectile>();
                    }
                    else
                    {
                        _stopProjectiles.Clear();
                    }

                    // The hooks are copied out first, so stopping them does not enumerate the
                    // dictionary that _OnHookEndOfLife removes entries from.
                    _stopProjectiles.AddRange(_hookProjectiles.Values);
                    for (int i = _stopProjectiles.Count - 1; i >= 0; i--)
                    {
                        _stopProjectiles[i].Stop();
                    }

                    break;

                default:
                    base.EffectCommandHandler(eventData);
                    break;
            }
        }

        private Projectile _ThrowHook(Vector3 direction)
        {
            Projectile hook = hooksPool.Get<Projectile>();

            // Every trigger field is reassigned on each throw because the projectile comes from a
            // pool and can carry values from an earlier use.
            hook.DamageTrigger.damage = _axeParams.hookThrowDamage;
            hook.DamageTrigger.damageMultiplier = _GetDamageMultiplierAbsolute();
            hook.DamageTrigger.rage = _axeParams.hookThrowRage;
            hook.DamageTrigger.damageType = DamageType.CriticalAttack;
            hook.DamageTrigger.damageRate = DamageRate.Free;

            var hookCollisionData = new HookCollisionData();
            hookCollisionData.hitFx = (int)_axeParams.hookHitFx;
            // The hook damage handler runs the base damage logic itself, so the base handler is
            // kept off the trigger; the hook handlers are added on every throw of a pooled hook.
            hook.DamageTrigger.DamageEvent -= OnDamageEvent;
			
			hook.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
			hook.DamageTrigger.OwnerAvatarState = _ownerState;

            hook.DamageTrigger.DamageEvent += _OnHookDamage;
            hook.DamageTrigger.CollisionEvent += _OnHookCollision;

            // Hooks keep flying through hits; stopping is done explicitly by _OnHookDamage and
            // _OnHookCollision.
            hook.stopOnFirstHit = false;
            hook.endOfLifeCallback += _OnHookEndOfLife;

            Vector3[] motionParams = null;
            // The start point is the weapon position lifted to hookThrowHeight and moved one unit
            // along the direction.
            FillHookMotionData(ref motionParams, _axeParams, transform.position.WithY(hookThrowHeight) + direction, direction, _ownerState.Id);
            hook.Play(_ownerState.player, motionParams, null);

            // Reports the throw as a heavy attack attempt with the trigger's damage type.
            _attackEventData.type = hook.DamageTrigger.damageType;
            _attackEventData.heavy = true;

            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

            return hook;
        }

        private void _OnHookEndOfLife(Projectile p)
        {
            _hookProjectiles.Remove(p.DamageTrigger);
        }

        private bool _OnHookDamage(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            Projectile projectile;
            // A hook hit needs all three: the trigger is still registered, the receiver is not
            // null, and damage is positive. Otherwise only the base damage logic runs.
            if (_hookProjectiles.TryGetValue(damageTrigger, out projectile) && damageReceiver != null && damage > 0f)
            {
                AttackTarget attackTarget = GameManagers.Targeting.GetAttackTargetById(damageReceiver.OwnerId);
                if (attackTarget != null && attackTarget.IsViable())
                {
                    Vector3 delta = damageTrigger.transform.position - attackTarget.GetBallisticPoint();

                    // hook with target
                    _hookHitEventData.value = new Vector3(delta.x, attackTarget.GetEntityId().Value, delta.z);
                    SendEffectEvent(c_hookThrowHit, _hookHitEventData);
                    projectile.Stop();

                    // log damage
                    _damageEventData.value = new Vector2((damageTrigger.damage * damageTrigger.damageMultiplier) * -1, (int)damageTrigger.damageType);
                    SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_Hit, _damageEventData);
                }
            }

            // The base damage handling runs on every call, whether it was a hook hit or not, and
            // its result is returned.
            return base.OnDamageEvent(damageTrigger, damageReceiver, damage);
        }

        private void _OnHookCollision(DamageTrigger.CollisionData collisionData)
        {
            Projectile projectile;
            // Only colliders on nonEntityHookCollisionMask layers stop the hook here; hits on
            // entities go through _OnHookDamage.
            if (PhysicsUtils.CheckColliderAgainstMask(collisionData.collider, nonEntityHookCollisionMask))
            {
                if (_hookProjectiles.TryGetValue(collisionData.trigger, out projectile))
                {
                    // hook with non target
                    _hookHitEventData.value = new Vector3(collisionData.collisionPoint.x, -1f, collisionData.collisionPoint.z);
                    SendEffectEvent(c_hookThrowHit, _hookHitEventData);
                    projectile.Stop();
                }
            }
        }

        /// <summary>
        /// Reuses the caller's array when it has at least four elements and otherwise replaces it.
        /// Example: pos (1,10,0), dir (1,0,0), hookThrowMaxRange 8 and hookThrowSpeed 20 give [0] =
        /// (-7,10,0), [1] = (20,0,0), [2] = (0,90,16) and [3] = (owner id,1,0.5).
        /// </summary>
        public static void FillHookMotionData(ref Vector3[] motionParams, HeroWeaponParams_Axe axeParams, Vector3 pos, Vector3 dir, EntityId ownerId)
        {
            if (motionParams == null || motionParams.Length < 4)
            {
                motionParams = new Vector3[4];
            }

            motionParams[0] = pos - (dir * axeParams.hookThrowMaxRange).WithY(0f);
            motionParams[1] = dir.normalized * axeParams.hookThrowSpeed;
            motionParams[2] = new Vector3(0f, 90f, 2f * axeParams.hookThrowMaxRange);
            motionParams[3] = new Vector3(ownerId.Value, 1f, 0.5f);  // x = owner id / y = state [0 inactive, 1 moving, 2 fixed to enemy, 3 fixed to ground, 4 returning] / z = hook speed modifier
        }

        public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            // Secondary attacks measure the distance from pos to the forward ray of _transform
            // instead of using the base rule.
            if (damageType == DamageType.SecondaryAttack)
            {
                return VectorMath.V3DistanceToForwardRay(_transform, pos);
            }

            return base.GetDistanceToDamage(pos, targetPos, damageType);
        }
    }
}
