/*
 * Raises a stack's rage gain multiplier by the configured level-up amount when the modifier is set
 * up, and again on each refresh.
 */
namespace TalviNix
{
    public class HeroModifier_LevelUp_Rage : Modifier
    {
        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            // The direct cast throws if the parameters are not a HeroModifierParams_LevelUp_Rage.
            var heroConfig = (HeroModifierParams_LevelUp_Rage) _parameters;
            modifierStack.AddResource(ModifierStack.ModifiableParameters.RageGainMultiplier,
                heroConfig.levelUpRageGainMultiplierAdditive);
        }

        public override void Refresh()
        {
            base.Refresh();
            var heroConfig = (HeroModifierParams_LevelUp_Rage) _parameters;
            // Passes the same amount again, so with the default 0.5, setup plus one refresh passes
            // 0.5 twice.
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.RageGainMultiplier,
                heroConfig.levelUpRageGainMultiplierAdditive);
        }
    }
}
