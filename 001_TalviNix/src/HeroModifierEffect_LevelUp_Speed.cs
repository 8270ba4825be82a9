/*
 * Adds the speed level-up bonuses to a hero's avatar-state stack, on top of the base level-up
 * effect. Setup and every Refresh pass the configured movement speed multiplier, evade speed and
 * evade time amounts to AddResource.
 */
namespace TalviNix
{
    public class HeroModifierEffect_LevelUp_Speed : HeroModifierEffect_LevelUp_Base
    {
        private HeroModifierParams_LevelUp_Speed _config;
        private AvatarStateModifierStack _stateStack;

        public override void Setup(ModifierStack modifierStack, ModifierParameters parameters)
        {
            base.Setup(modifierStack, parameters);
            // Assumes the stack is an AvatarStateModifierStack, because all three AddResource
            // calls below go through it.
            _stateStack = _modifierStack as AvatarStateModifierStack;
            _config = _parameters as HeroModifierParams_LevelUp_Speed;
            _stateStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier, _config.levelUpSpeedValueAdditive);
            _stateStack.AddResource(ModifierStack.ModifiableParameters.EvadeSpeed, _config.levelUpEvadeSpeedAdditive);
            _stateStack.AddResource(ModifierStack.ModifiableParameters.EvadeTime, _config.levelUpEvadeTimeAdditive);
        }

        public override void Refresh()
        {
            base.Refresh();
            // Repeats the three calls from Setup, so with the default config each refresh passes
            // another 0.2 to movement speed, 0.1 to evade speed and 0.1 to evade time.
            _stateStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier, _config.levelUpSpeedValueAdditive);
            _stateStack.AddResource(ModifierStack.ModifiableParameters.EvadeSpeed, _config.levelUpEvadeSpeedAdditive);
            _stateStack.AddResource(ModifierStack.ModifiableParameters.EvadeTime, _config.levelUpEvadeTimeAdditive);
        }
    }
}
