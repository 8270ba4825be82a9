/*
 * Grants a pickup's resource once, in Setup, by mapping the configured AvatarState.Resource onto a
 * ModifiableParameters key and adding gainedValue.
 */
namespace TalviNix
{
    public class PickupModifier_Resource : Modifier
    {
        private PickupModifierParams_Resource _config;

        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            _config = _parameters as PickupModifierParams_Resource;

            // All three cooldown kinds feed the single Cooldown parameter, so Cooldown_Extra_1
            // with a value of 1 adds 1 to Cooldown; other resource values add nothing. Because
            // there is no Refresh override, adding the pickup again while this modifier exists
            // adds nothing here.
            switch (_config.resource)
            {
                case AvatarState.Resource.HitPoints:
                    _modifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints, _config.gainedValue);
                    break;
                case AvatarState.Resource.Rage:
                    _modifierStack.AddResource(ModifierStack.ModifiableParameters.Rage, _config.gainedValue);
                    break;
                case AvatarState.Resource.Cooldown_Base:
                case AvatarState.Resource.Cooldown_Extra_0:
                case AvatarState.Resource.Cooldown_Extra_1:
                    _modifierStack.AddResource(ModifierStack.ModifiableParameters.Cooldown, _config.gainedValue);
                    break;
            }
        }
    }
}
