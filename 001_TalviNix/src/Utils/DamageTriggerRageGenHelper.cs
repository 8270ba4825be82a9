using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Gives the owner of its damage trigger the rage the trigger earns, for triggers that no
    /// weapon listens to, such as an exploding minion's blast: each hit adds the trigger's rage,
    /// scaled by the receiver's rage multiplier and by the share of the damage actually dealt.
    /// </summary>
    [RequireComponent(typeof(DamageTrigger))]
    public class DamageTriggerRageGenHelper : MonoBehaviour
    {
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
        }
    }
}
