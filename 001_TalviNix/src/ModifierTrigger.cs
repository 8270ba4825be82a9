/*
 * Links a damage trigger to a modifier. On Awake it resolves the referenced modifier asset's name
 * to an id and subscribes to the trigger's damage event. On each event it asks the damaged
 * receiver to add that modifier and reports successful additions through OnModifierAdded.
 */
using System;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Progression;

namespace TalviNix
{
    public class ModifierTrigger : MonoBehaviour
    {
        public TalviNix.Assets.DataAssetReference modifier;
        public EntityId ownerId = EntityId.Invalid;

        public Action<DamageReceiver, int> OnModifierAdded;

        public DamageTrigger damageTrigger;
        public bool requiresDamage;

        private int _modifierId;

        private void Awake()
        {
            _modifierId = -1;
            MatchMode.Parameters.GetModifier(modifier.name, out _modifierId);
            if (damageTrigger != null)
            {
                damageTrigger.DamageEvent += new DamageTrigger.DamageDelegate(DamageTrigger_DamageEvent);
            }
        }

        private bool DamageTrigger_DamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            // With requiresDamage set, damage of zero or less adds nothing. The callback fires
            // only when AddModifier reports success and a listener is attached.
            if ((damage > 0f || !requiresDamage) && damageReceiver.AddModifier(damageTrigger.Owner, _modifierId) && OnModifierAdded != null)
            {
                OnModifierAdded(damageReceiver, _modifierId);

            }
            return false;
        }

        private void OnDestroy()
        {
            if (damageTrigger != null)
            {
                // The removal uses a new delegate built from the same method, which matches the
                // subscription made in Awake.
                damageTrigger.DamageEvent -= new DamageTrigger.DamageDelegate(DamageTrigger_DamageEvent);
            }
        }
    }
}
