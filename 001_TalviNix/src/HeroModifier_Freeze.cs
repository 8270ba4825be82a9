/*
 * Gives a frozen hero a breakable shell. On setup it subscribes to the damage receiver and counts
 * damage from attackers other than the boss player against damageToBreak. Once that pool reaches
 * zero it removes its own modifier from the stack. OnDestroy unsubscribes.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroModifier_Freeze : Modifier
    {
        [Header("References")]
        public DamageReceiver damageReceiver;

        private float _hitPoints = 1f;
        
        public override void Setup(int id, ModifierStack modifierStack) {
            base.Setup(id, modifierStack);
            
            _hitPoints = ((HeroModifierParams_Freeze) _parameters).damageToBreak;
            // Unsubscribing first means a repeated Setup still leaves only one handler registered.
            damageReceiver.OnDamageReceivedCallback -= _OnDamageReceived;
            damageReceiver.OnDamageReceivedCallback += _OnDamageReceived;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (damageReceiver != null)
            {
                damageReceiver.OnDamageReceivedCallback -= _OnDamageReceived;
            }
        }

        private float _OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            // Boss hits return 0 and leave the pool untouched; any other hit returns its full
            // damage. With damageToBreak at 200, hits of 120 and then 90 leave -10 and remove the
            // modifier.
            if (attackerId == PlayerEntity.bossPlayer.Id)
            {
                return 0f;
            }
            _hitPoints -= damage;
            if (_hitPoints <= 0f)
            {
                _modifierStack.RemoveModifier(_id);
            }
            return damage;
        }
    }
}
