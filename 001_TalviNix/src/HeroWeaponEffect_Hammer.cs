/*
 * Runs a hammer-fall heavy attack: command c_hammerFall is handled here, and other commands go to
 * the base melee handler. Setup prepares hammerDamageArea and its damage and collision handlers
 * and leaves it inactive. Each fall restarts a coroutine that sets fresh damage and crit, places
 * the area at the requested ground point and enables it for one physics step. Each fall also fires
 * an AttackAttempt event.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    public class HeroWeaponEffect_Hammer : HeroWeaponEffect_Melee
    {
        public const int     c_hammerFall         = 10;
        public const int     c_hammerFallResponse = 6;
        public DamageArea    hammerDamageArea;
        private Coroutine _hammerFallRoutine;
        private HeroWeaponParams_Melee _config;

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            _config = _parameters as HeroWeaponParams_Melee;

            // This damage of 1 is overwritten in _HammerRoutine before each activation.
            hammerDamageArea.damage           = 1;
            hammerDamageArea.Owner            = _ownerState.Id;
            hammerDamageArea.TeamId           = _ownerState.player.character.RoomPlayer.TeamId;
            hammerDamageArea.OwnerAvatarState = _ownerState;
            // The heavy-attack rage is fixed once here, unlike damage, which is recomputed per
            // fall.
            hammerDamageArea.rage             = (int)_config.attackRageHeavy;
            hammerDamageArea.DamageEvent += _OnHammerDamage;
            hammerDamageArea.CollisionEvent += OnHammerHit;

            hammerDamageArea.rageLevel = HeroRageLevel.None;
            hammerDamageArea.damageType = DamageType.CriticalAttack;
            hammerDamageArea.gameObject.SetActive(false);
        }

        private void OnHammerHit(DamageTrigger.CollisionData data)
        {
            if (data.receiver != null)
            {
                // Shows damage numbers on the owner's controller for any receiver, using the
                // area's damage times multiplier rounded, aimed at the receiver's owner id.
                GameFxManager.PlayFxData hitFxData = new GameFxManager.PlayFxData(_ownerState.Id, null, null, new GameFxManager.DamageFxData());
                hitFxData.dmgData.dmgType = (int)hammerDamageArea.damageType;
                hitFxData.dmgData.damage  = Mathf.RoundToInt(hammerDamageArea.damage * hammerDamageArea.damageMultiplier);
                hitFxData.targetId        = (int)data.receiver.OwnerId.Value;
                GameManagers.Fx.PlayOnController(_ownerState, (int)GameManagers.Fx.damageNumbers, hitFxData,
                                                 out int _);
            }
        }

        /// <summary>
        /// For bot owners this skips OnDamageEvent and returns false. Otherwise it returns whatever
        /// OnDamageEvent returns.
        /// </summary>
        private bool _OnHammerDamage(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            if (_ownerState.player.character.RoomPlayer.IsBot())
            {
                return false;
            }

            return OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
        {
            if (eventData.commandId == c_hammerFall)
            {
                _HammerFall(eventData);
                return;
            }

            base.EffectCommandHandler(eventData);
        }

        private void _HammerFall(AvatarItem.EffectCommandEventData data)
        {
            AvatarItem.EffectParamsEventData eventData = data as AvatarItem.EffectParamsEventData;

            // The payload gives only X and Z; Y comes from the hammer's own height.
            var pos = new Vector3(eventData.data[0], transform.position.y, eventData.data[1]);

            // A new fall cancels a pending one. The new routine re-enables and then disables the
            // area, so it still ends inactive.
            if (_hammerFallRoutine != null)
            {
                StopCoroutine(_hammerFallRoutine);
            }

            _hammerFallRoutine = StartCoroutine(_HammerRoutine(pos));

            _attackEventData.type = hammerDamageArea.damageType;
            _attackEventData.heavy = true;
            GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
        }

        private IEnumerator _HammerRoutine(Vector3 pos)
        {
            // For example, 60 heavy damage times a 1.5 multiplier gives 90. Crit sets the separate
            // damageMultiplier when Random.value is below critChance.
            hammerDamageArea.damage           = (int)(_config.attackDamageHeavy * _GetDamageMultiplierAbsolute());
            hammerDamageArea.damageMultiplier = Random.value < _config.critChance ? _config.critDamage : 1f;

            hammerDamageArea.gameObject.SetActive(true);
            // The move happens in the same frame as activation, before the physics step, so
            // collisions are checked at the target point.
            hammerDamageArea.transform.position = pos;
            yield return new WaitForFixedUpdate();
            hammerDamageArea.gameObject.SetActive(false);
        }
    }
}
