/*
 * Adds the configured damage and ability damage increments on setup and subtracts the same values
 * in OnDestroy. The stack's sums are back where they started once the modifier is gone.
 */
using UnityEngine;

namespace TalviNix
{
    public class Modifier_DamageBuff : Modifier
    {
        private ModifierParams_DamageBuff _config;
        
        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            _config = (ModifierParams_DamageBuff) _parameters;
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.DamageMultiplier, _config.damageIncrease);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.AbilityDamageMultiplier, _config.abilityDamageMultiplier);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // _config is assigned in Setup, so this subtraction assumes Setup has already run.
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.DamageMultiplier, -_config.damageIncrease);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.AbilityDamageMultiplier, -_config.abilityDamageMultiplier);
        }
    }
}
