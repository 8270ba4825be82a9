/*
 * Makes a hero's gadget ready for a tutorial step once the base configurator has run. Rage fills
 * rage with float.MaxValue, and Ability zeroes the ability cooldown.
 */
using UnityEngine;

using TalviNix;

public class HeroGadgetSetup : PlayerConfigurator
{
    public enum GadgetType { Rage, Ability };
    public GadgetType   gadgetType;

    public override void Apply(IGameRoomPlayer player)
    {
        base.Apply(player);

        HeroPlayer heroPlayer = _playerEntity as HeroPlayer;
        switch(gadgetType)
        {
            case GadgetType.Rage:
                heroPlayer.AvatarState.IncreaseRage(float.MaxValue);
                break;
            case GadgetType.Ability:
                heroPlayer.AvatarState.CooldownRemaining = 0f;
                break;
        }
    }
}
