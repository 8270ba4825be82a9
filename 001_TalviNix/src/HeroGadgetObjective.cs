/*
 * Completes a tutorial objective once the assigned hero's ability item, or for any other type its
 * selectable gadget, reports CanBeUsed. The gadget is chosen when a HeroPlayer is assigned, and a
 * coroutine polls it each frame. Other player types never complete.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TalviNix;

public class HeroGadgetObjective : PlayerObjective
{
    // Members
    public enum GadgetType { Rage, Ability };
    public GadgetType   gadgetType;

    private Gadget      _heroGadget;

    protected override void _OnPlayerAssigned()
    {
        base._OnPlayerAssigned();

        HeroPlayer player = PlayerEntity.GetPlayerEntity(_player) as HeroPlayer;
        if(player)
        {
            if(gadgetType == GadgetType.Ability)
            {
                _heroGadget = (player.AvatarState.avatar as HeroAvatar).AbilityItem;
            }
            else
            {
                _heroGadget = (player.avatarState.avatar as HeroAvatar).SelectableGadget;
            }

            StartCoroutine(_WaitForGadget());
        }
    }

    IEnumerator _WaitForGadget()
    {
        yield return new WaitUntil(() => _heroGadget.CanBeUsed);

        IsCompleted = true;
    }
}
