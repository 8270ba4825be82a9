/*
 * Turns heavy primary launches into a set of spinning hatchets that follow curved paths and pass
 * through targets. Every other command, including basic launches, goes to the ranged base handler.
 * Setup must run the base first so the ranged config exists before it is viewed as hatchet
 * parameters.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroWeaponEffect_Hatchets : HeroWeaponEffect_Ranged
    {
        /// <summary>
        /// Same object as _config seen as hatchet parameters; it is null if the loaded set is
        /// another type, and the launch reads it for every hatchet.
        /// </summary>
        private HeroWeaponParams_Hatchets _hatchetParams;

        public override void Setup (AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            _hatchetParams = _config as HeroWeaponParams_Hatchets;
        }

        public override void EffectCommandHandler (AvatarItem.EffectCommandEventData eventData)
        {
            // Only a launch whose ids mark a primary attack with the heavy flag ids[2] == 1 is
            // handled here. It returns without calling the base, so the base does not launch
            // projectiles for it too.
            if (eventData.commandId == (ushort) Events.LaunchProjectile)
            {
                AvatarItem.EffectParamsEventData effectEvent = (AvatarItem.EffectParamsEventData)eventData;
                if (effectEvent.ids[0] == (int) DamageType.PrimaryAttack && effectEvent.ids[2] == 1)
                {
                    _LaunchSpiningAxes(effectEvent);
                    return;
                }
            }
            base.EffectCommandHandler(eventData);
        }

        private void _LaunchSpiningAxes (AvatarItem.EffectParamsEventData launchData)
        {
            int i = 0;

            // Layout: data[0] is the hatchet count and data[1..3] a vector used as the hit
            // direction and, normalized, as the velocity direction. Two floats are skipped, then
            // three floats follow per hatchet, so two hatchets need at least 12 floats.
            int hatchetsCount = (int) launchData.data[i++];
            var collisionOrigin = new Vector3 (launchData.data[i++], launchData.data[i++], launchData.data[i++]);

            /// Skip the rest
            i += 2;

            for (int k = 0; k < hatchetsCount; k++)
            {
                // Crit is rolled per hatchet. Damage and rage are recomputed each pass from the
                // same config, with rage scaled by the rage gain multiplier, and the rage level
                // comes from ids[1].
                bool critHit = Random.value < _config.critChance;

                var bullet = heavyProjectilePool.Get<Projectile>();
                bullet.DamageTrigger.damage = (int) (_config.attackDamageHeavy * _GetDamageMultiplierAbsolute());
                bullet.DamageTrigger.damageMultiplier = critHit ? _config.critDamage : 1f;
                bullet.DamageTrigger.rage = (int) (_config.attackRageHeavy * _GetRageGainMultiplierAbsolute());
                bullet.DamageTrigger.rageLevel = (HeroRageLevel) launchData.ids[1];
                bullet.DamageTrigger.damageType = (DamageType) (critHit ? 6 : 1);
                bullet.DamageTrigger.damageRate = DamageRate.Retrigger;

                var collisionData = new CollisionData()
                {
                    damageType = bullet.DamageTrigger.damageType,
                    hitFx = (int) _config.heavyAttackHit,
                    direction = collisionOrigin
                };

                bullet.DamageTrigger.DamageEvent += OnDamageEvent;
                bullet.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
                bullet.DamageTrigger.OwnerAvatarState = _ownerState;
                bullet.DamageTrigger.customData = collisionData;

                var targetDirection = new Vector3 (launchData.data[i++], launchData.data[i++], launchData.data[i++]);
                var bulletMotionData = new Vector3[4];
                bulletMotionData[0] = targetDirection;
                bulletMotionData[1] = collisionOrigin.normalized * _config.heavyAttackProjectileSpeed;
                // The arc width sign alternates by index: hatchets 0, 2, 4 get
                // +heavyAttackArcWidth and 1, 3 get the negative. Element 3 packs the owner id as
                // a float together with the lerp-cycle and stop-after-turns settings.
                bulletMotionData[2] = new Vector3 (_hatchetParams.heavyAttackArcWidth * (k%2 == 0 ? 1 : -1), _hatchetParams.startAngularOffset, _hatchetParams.heavyAttackArcLength);
                bulletMotionData[3] = new Vector3 (_ownerState.Id.Value, _hatchetParams.relativeEntityLerpCycles, _hatchetParams.stopAfterTurns);

                bullet.stopOnFirstHit = false;
                bullet.Play (_ownerState.player, bulletMotionData, HitCallback, (int)_config.heavyAttack, (int)_config.heavyAttackHit);
                
                // One heavy AttackAttempt per hatchet, typed by that hatchet's own crit roll.
                _attackEventData.type = bullet.DamageTrigger.damageType;
                _attackEventData.heavy = true;
                GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
            }
        }
    }
}
