/*
 * Drives a damage area owned by the javelin, which three commands switch between full damage,
 * reduced damage and off; other commands go to the ranged base. Setup binds the area to the owner
 * and team, hooks its damage and collision events, and leaves it inactive. A collision that passes
 * the shield and priority checks reports a target and plays the heavy hit effect at the contact
 * point.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroWeaponEffect_Javelin : HeroWeaponEffect_Ranged
    {
        public const ushort c_surfDamageOnReq = 70;
        public const ushort c_surfDamageHalfReq = 71;
        public const ushort c_surfDamageOffReq = 72;

        public override void Setup (AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            // Requires javelin parameters; otherwise the as-cast leaves _javParams null and the
            // commands below throw.
            _javParams = _parameters as HeroWeaponParams_Javelin;

            surfDamage.Owner = _ownerState.Id;
            surfDamage.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            surfDamage.OwnerAvatarState = _ownerState;
            surfDamage.DamageEvent += base.OnDamageEvent;
            surfDamage.CollisionEvent += _OnDamageCollision;
            surfDamage.damageRate = DamageRate.Retrigger;
            surfDamage.gameObject.SetActive(false);
        }

        public DamageArea surfDamage;
        private HeroWeaponParams_Javelin _javParams;

        public override void EffectCommandHandler (AvatarItem.EffectCommandEventData eventData)
        {
            switch (eventData.commandId)
            {
                case c_surfDamageOnReq:
                    // The crit is rolled once per activation, so the chosen multiplier holds for
                    // every hit until the next on request. The type is set to CriticalAttack
                    // whether or not the roll succeeded.
                    surfDamage.rage = (int) (_javParams.attackRageHeavy * _GetRageGainMultiplierAbsolute());
                    surfDamage.damage = (int) (_javParams.attackDamageHeavy * _GetDamageMultiplierAbsolute());
                    surfDamage.damageMultiplier = Random.value < _javParams.critChance ? _javParams.critDamage : 1f;
                    surfDamage.damageType = DamageType.CriticalAttack;
                    surfDamage.gameObject.SetActive(true);
                    break;

                case c_surfDamageHalfReq:
                    // Drops damage to surfLowHeavyDamage with no crit but leaves the area's active
                    // state alone, so it matters only while an earlier on request keeps the area
                    // running.
                    surfDamage.rage = (int) (_javParams.attackRageHeavy * _GetRageGainMultiplierAbsolute());
                    surfDamage.damage = (int) (_javParams.surfLowHeavyDamage * _GetDamageMultiplierAbsolute());
                    surfDamage.damageMultiplier = 1f;
                    surfDamage.damageType = DamageType.PrimaryAttack;
                    break;

                case c_surfDamageOffReq:
                    surfDamage.gameObject.SetActive(false);
                    break;

                default:
                    base.EffectCommandHandler(eventData);
                    break;
            }
        }

        private void _OnDamageCollision (DamageTrigger.CollisionData collisionData)
        {
            // A hit counts only when collider, trigger and receiver are all present, the receiver
            // is unshielded, and its minimum priority does not exceed the trigger's priority.
            if (collisionData.collider != null && collisionData.trigger != null && collisionData.receiver != null && !collisionData.receiver.IsShielded && collisionData.receiver.minimumPriority <= collisionData.trigger.priority)
            {
                SendEffectEvent(c_msgHasTargeted, null);

                var effectPlayData = new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[2]);
                effectPlayData.data[0] = collisionData.collisionPoint;
                // The second fx vector is the unit direction from this object to the contact
                // point.
                effectPlayData.data[1] = (-transform.position + collisionData.collisionPoint).normalized;
                // Damage numbers are attached only for a non-bot owner; damage 80 with multiplier
                // 1.5 shows 120.
                if (!_ownerState.player.character.RoomPlayer.IsBot())
                {
                    effectPlayData.dmgData = new GameFxManager.DamageFxData()
                    {
                        dmgType = (int) collisionData.trigger.damageType,
                        damage = Mathf.RoundToInt(collisionData.trigger.damage * collisionData.trigger.damageMultiplier)
                    };
                }
                int fxId;
                GameManagers.Fx.Play(FxTarget.Everyone, (int) _javParams.heavyAttackHit, effectPlayData, out fxId);
            }
        }
    }
}
