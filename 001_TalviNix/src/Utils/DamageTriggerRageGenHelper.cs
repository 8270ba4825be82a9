using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
<<<<<<< HEAD
    /// Hands the damage its trigger deals to the owner's weapon effect, so the owner gains the
    /// trigger's rage as from its own weapon. childActor is the actor that spawned the trigger.
=======
    /// Gives the owner of its damage trigger the rage the trigger earns, for triggers that no
    /// weapon listens to, such as an exploding minion's blast: each hit adds the trigger's rage,
    /// scaled by the receiver's rage multiplier and by the share of the damage actually dealt.
>>>>>>> gameplay
    /// </summary>
    [RequireComponent(typeof(DamageTrigger))]
    public class DamageTriggerRageGenHelper : MonoBehaviour
    {
<<<<<<< HEAD
        public Actor childActor;

        DamageTrigger _damageTrigger;

        void Awake()
        {
            _damageTrigger = GetComponent<DamageTrigger>();
            _damageTrigger.DamageEvent += _OnDamageEvent;
        }

        void OnDestroy()
        {
            _damageTrigger.DamageEvent -= _OnDamageEvent;
        }

        /// <summary>
        /// Weapon effects live on the owner's master only, so elsewhere the hit gives no rage.
        /// </summary>
        bool _OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            AvatarState owner = damageTrigger.OwnerAvatarState;
            if (owner == null || owner.ItemEffects == null || owner.avatar.Weapon == null)
                return false;

            AvatarItemEffect weaponEffect;
            if (!owner.ItemEffects.TryGetValue(owner.avatar.Weapon.id, out weaponEffect))
                return false;

            return weaponEffect.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
=======
        /// <summary>
        /// The actor that spawned the trigger.
        /// </summary>
        public BaseMinion childActor;

        DamageTrigger damageTrigger;

        void Awake()
        {
            damageTrigger = GetComponent<DamageTrigger>();
            damageTrigger.DamageEvent += OnDamageEvent;
        }

        private void OnDestroy()
        {
            damageTrigger.DamageEvent -= OnDamageEvent;
        }

        bool OnDamageEvent(DamageTrigger trigger, DamageReceiver damageReceiver, float damageDealt)
        {
            AvatarState owner = trigger.OwnerAvatarState;
            if (owner == null || damageReceiver == null || !(damageDealt > 0.0f) || trigger.rage <= 0)
            {
                return false;
            }

            float fullDamage = trigger.damage * trigger.damageMultiplier;
            float share = fullDamage > 0.0f ? damageDealt / fullDamage : 1.0f;
            owner.IncreaseRage((int)(trigger.rage * damageReceiver.rageMultiplier * share));
            return true;
>>>>>>> gameplay
        }
    }
}
