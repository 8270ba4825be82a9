/*
 * Fires a volley of arcing crossbow bolts when the spread-shot command arrives, and forwards ammo
 * counts to the effect's listeners. Every other command falls through to the ranged base handler.
 * For each arrow, a volley picks a fanned direction, a random range and a crit roll, then fills a
 * primary-pool projectile's damage trigger and launches it along a ballistic arc. Damage, rage,
 * speed and spread all come from the crossbow parameter set that the base Setup loads.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroWeaponEffect_Crossbow : HeroWeaponEffect_Ranged
    {
        public const ushort c_spreadShot = 15;
        private const ushort c_msgAmmoUpdate = 91;

        public override void Setup (AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
        }

        /// <summary>
        /// One instance is reused for every ammo update, so its value is overwritten before each
        /// send and a listener holding it sees the next update's value.
        /// </summary>
        private IntEventData _ammoEventData = new IntEventData(0);

        /// <summary>
        /// Reads ids[0] as the arrow count, data[0..2] as the aim vector and data[3..5] as the
        /// launch origin; with a count of zero the loop launches nothing. The aim vector is rotated
        /// per arrow and used directly as its flight direction, and is also stored as the hit
        /// direction.
        /// </summary>
        private void _LauchArrows(AvatarItem.EffectCommandEventData eventData)
        {
            AvatarItem.EffectParamsEventData effectEvent = (AvatarItem.EffectParamsEventData) eventData;
            DamageType damageType = DamageType.PrimaryAttack;
            int count = effectEvent.ids[0];

            /// Unpack motion data
            int i = 0;
            Vector3 aimDirInverse = new Vector3 (effectEvent.data[i++], effectEvent.data[i++], effectEvent.data[i++]);
            Vector3 origin = new Vector3 (effectEvent.data[i++], effectEvent.data[i++], effectEvent.data[i++]);

            Vector3[] bulletMotionData = null;

            int szAttack;
            int szAttackHit;
            bool isCrit;
            float projectileSpeed = 0f;
            int basicAttackDamage = 0;
            int basicAttackRage = 0;

            // Requires the loaded parameters to be a HeroWeaponParams_Crossbow, because the
            // as-cast yields null otherwise and the next line throws.
            var crossbowParams = _parameters as HeroWeaponParams_Crossbow;

            szAttack = (int) crossbowParams.heavyAttack;
            szAttackHit = (int) crossbowParams.heavyAttackHit;

            // A single CollisionData is built per volley and attached to every arrow, so all
            // arrows of a volley share one instance.
            CollisionData collisionData = new CollisionData()
            {
                damageType = damageType,
                hitFx = szAttackHit,
                direction = aimDirInverse
            };

            float arcAngle = crossbowParams.spreadArcPerArrow;

            projectileSpeed = crossbowParams.primaryAttackProjectileSpeed;
            // The damage multiplier is applied here once, so 100 heavy damage at a 1.2 multiplier
            // gives 120 per arrow.
            basicAttackDamage = (int) (crossbowParams.attackDamageHeavy * _GetDamageMultiplierAbsolute());
            basicAttackRage = (int)crossbowParams.attackRageHeavy;

            float targetDistance         = 0f;
            for (int f = 0; f < count; ++f)
            {
                Vector3 dir;
                if (count == 0)
                {
                    dir = aimDirInverse;
                }
                else
                {
                    // Each arrow turns about the vertical axis by a random amount in [0,
                    // spreadArcRandomness] plus its place in the fan. With arcAngle 30,
                    // spreadCurve(3) = 1 and 3 arrows, arcHalfRange is 15 and the fan angles are
                    // -15, -5 and 5, since f/count runs from 0 up to (count-1)/count.
                    float arcHalfRange = arcAngle * 0.5f * crossbowParams.spreadCurve.Evaluate(count);
                    dir = Quaternion.AngleAxis(Random.value * crossbowParams.spreadArcRandomness + Mathf.Lerp(-arcHalfRange, arcHalfRange, (float)f / count), Vector3.up) * aimDirInverse;
                }

                // Crit is rolled per arrow. A crit sets the multiplier to critDamage and the type
                // value to 6, otherwise 1, on both the trigger and the AttackAttempt event.
                isCrit = Random.value < crossbowParams.critChance;

                var bullet = primaryProjectilePool.Get<Projectile>();
                bullet.stopOnFirstHit = true;
                bullet.DamageTrigger.damage = basicAttackDamage;
                bullet.DamageTrigger.damageMultiplier = isCrit ? crossbowParams.critDamage : 1f;
                bullet.DamageTrigger.rage = basicAttackRage;
                bullet.DamageTrigger.rageLevel = HeroRageLevel.None;
                bullet.DamageTrigger.damageType = (DamageType)(isCrit ? 6 : 1);
                bullet.DamageTrigger.customData = collisionData;
                bullet.DamageTrigger.OwnerAvatarState = _ownerState;
                bullet.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
                bullet.DamageTrigger.DamageEvent += OnDamageEvent;

                // A fresh array per arrow holds the origin plus a vector and a float (in element
                // 2's x) written by GetBallisticArc from the speed, target point and apex height.
                bulletMotionData = new Vector3[3];

                bulletMotionData[0] = origin;
                // Range is drawn uniformly between the basic attack minimum and maximum,
                // independently for each arrow.
                targetDistance = Mathf.Lerp (crossbowParams.basicAttackMinRange, crossbowParams.basicAttackMaxRange, Random.value);
                float targetHeight = 1f;
                // The apex rises with range: origin.y 1.5, range 10 of a 20 maximum and
                // basicAttackArchHeight 5 give 1.5 + Lerp(1, 5, 0.5) = 4.5.
                float arcHeight = Mathf.Max(origin.y, targetHeight) + Mathf.Lerp (1f, crossbowParams.basicAttackArchHeight, targetDistance / crossbowParams.basicAttackMaxRange);
                MotionMath.GetBallisticArc (origin, projectileSpeed, origin + dir * targetDistance + Vector3.up * targetHeight, arcHeight, out bulletMotionData[1], out bulletMotionData[2].x);
                bullet.Play (_ownerState.player, bulletMotionData, HitCallback, szAttack, szAttackHit);

                // One AttackAttempt per arrow, reusing the shared attack event data and always
                // marked heavy.
                _attackEventData.type = (DamageType)(isCrit ? 6 : 1);
                _attackEventData.heavy = true;
                GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
            }
        }

        public override void EffectCommandHandler (AvatarItem.EffectCommandEventData eventData)
        {
            // The two handled ids never reach the base handler; every other id, including the
            // base's launch and special commands, is passed on.
            switch (eventData.commandId)
            {
                case c_spreadShot:
                    _LauchArrows(eventData);
                    break;
                case c_msgAmmoUpdate:
                    _ammoEventData.value = ((AvatarItem.EffectParamsEventData) eventData).ids[0];
                    SendEffectEvent(c_msgAmmoUpdate, _ammoEventData);
                    break;
                default:
                    base.EffectCommandHandler(eventData);
                    break;
            }
        }
    }
}
