/*
 * Prepares a boss player for a gadget tutorial step once the base configurator has run. It fills
 * rage or zeroes one cooldown so the chosen gadget can be used at once.
 */
using UnityEngine;

using TalviNix;

public class BossGadgetSetup : PlayerConfigurator
{
    public enum GadgetType { Rage, Dispel, Traps, Heal };
    public GadgetType   gadgetType;

    public override void Apply(IGameRoomPlayer player)
    {
        base.Apply(player);

        // Relies on base.Apply having set _playerEntity; the cast expects the configured player to
        // be a BossPlayer.
        BossPlayer bossPlayer = _playerEntity as BossPlayer;
        switch(gadgetType)
        {
            case GadgetType.Rage:
                bossPlayer.AvatarState.IncreaseRage(float.MaxValue);
                break;
            case GadgetType.Dispel:
                (bossPlayer.AvatarState as BossAvatarState).PrimaryGadgetCd = 0f;
                break;
            case GadgetType.Traps:
                (bossPlayer.AvatarState as BossAvatarState).CooldownRemaining = 0f;
                break;
            case GadgetType.Heal:
                (bossPlayer.AvatarState as BossAvatarState).SecondaryGadgetCd = 0f;
                break;
        }
    }
}
