/*
 * Base for ability effects; lets subclasses send the owner's remaining cooldown as a
 * refresh-cooldown effect event.
 */
namespace TalviNix
{
    public class AbilityItemEffect : GadgetEffect
    {
        public const ushort c_ItemEffectEvent_RefreshCooldown         = 110;

        protected void _RecheckCooldown()
        {
            SendEffectEvent(c_ItemEffectEvent_RefreshCooldown, new FloatEventData(_ownerState.CooldownRemaining));
        }
    }
}
