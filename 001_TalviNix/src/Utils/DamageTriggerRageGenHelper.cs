using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Hands the damage its trigger deals to the owner's weapon effect, so the owner gains the
    /// trigger's rage as from its own weapon. childActor is the actor that spawned the trigger.
    /// </summary>
    [RequireComponent(typeof(DamageTrigger))]
    public class DamageTriggerRageGenHelper : MonoBehaviour
    {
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
        }
    }
}
