/*
 * Rebuilds the filter's object lists for the local non-bot hero's HUD, discarding whatever the
 * base collected. In highlight mode each flagged HUD part is forced visible and its frame added to
 * the enabled objects. Otherwise rage and ability visibility simply mirror the flags.
 */
using UnityEngine;

using TalviNix.Utils;
using TalviNix;

public class HeroHudFilter : GameObjectsFilter
{
    // Members
    public bool rage;
    public bool ability;

    protected override void _PrepareObjectLists()
    {
        base._PrepareObjectLists();

        _enabledObjects.Clear();
        _disabledObjects.Clear();

        IGameRoomPlayer player = GameManagers.Room.FindLocalPlayer(p => !p.IsBot());
        if(player.Faction == PlayerFaction.HERO)
        {
            HeroPlayer heroPlayer = PlayerEntity.GetPlayerEntity(player) as HeroPlayer;
            if(heroPlayer)
            {
                HeroHud_AllStats hud = heroPlayer.AvatarState.avatar.Hud as HeroHud_AllStats;
                if (hud)
                {
                    if(highlight)
                    {
                        if(rage)
                        {
                            hud.RageVisible = true;
                            _enabledObjects.Add(hud.rageFrame);
                        }

                        if(ability)
                        {
                            hud.AbilityVisible = true;
                            _enabledObjects.Add(hud.abilityFrame);
                        }
                    }
                    else
                    {
                        // Unlike highlight mode, a false flag here hides that HUD part.
                        hud.AbilityVisible = ability;
                        hud.RageVisible = rage;
                    }
                }

                (heroPlayer.AvatarState.avatar as HeroAvatar).AbilityItem.enabled = ability;
            }
        }
    }
}
