/*
 * Adds the configured increment to the damage multiplier on setup and again on every refresh, so
 * each level-up stacks on the last. With 0.5, three applications raise the multiplier by 1.5, and
 * this class never subtracts it.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroModifier_LevelUp_Damage : Modifier
    {
        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.DamageMultiplier, ((HeroModifierParams_LevelUp_Damage)_parameters).levelUpDamageMultiplierAdditive);
        }

        public override void Refresh()
        {
            base.Refresh();
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.DamageMultiplier, ((HeroModifierParams_LevelUp_Damage)_parameters).levelUpDamageMultiplierAdditive);
        }
    }
}
