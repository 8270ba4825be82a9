/*
 * Completes a tutorial objective once the assigned boss player's chosen gadget becomes usable.
 * When the assigned player resolves to a BossPlayer, its avatar state is kept and a coroutine
 * polls each frame until the rage special attack or the selected gadget is ready. It then marks
 * the objective complete. Other player types never start the wait.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TalviNix;

public class BossGadgetObjective : PlayerObjective
{
    // Members
    public enum GadgetType { Rage, Dispel, Heal, Trap };
    public GadgetType   gadgetType;

    private BossAvatarState _bossState;

    protected override void _OnPlayerAssigned()
    {
        base._OnPlayerAssigned();

        BossPlayer player = PlayerEntity.GetPlayerEntity(_player) as BossPlayer;
        if(player)
        {
            _bossState = player.avatarState;
            StartCoroutine(_WaitForGadget());
        }
    }

    IEnumerator _WaitForGadget()
    {
        if(gadgetType == GadgetType.Rage)
        {
            yield return new WaitUntil(() => ((_bossState.avatar as BossAvatar).Weapon as BossWeapon).CanUseSpecialAttack);
        }
        else
        {
            Gadget gadget = null;
            switch (gadgetType)
            {
                case GadgetType.Dispel:
                    gadget = (_bossState.avatar as BossAvatar).PrimaryGadget;
                    break;
                case GadgetType.Heal:
                    gadget = (_bossState.avatar as BossAvatar).SecondaryGadget;
                    break;
                case GadgetType.Trap:
                    gadget = (_bossState.avatar as BossAvatar).HazardActivator;
                    break;
            }

            yield return new WaitUntil(() => gadget.CanBeUsed);
        }

        IsCompleted = true;
    }
}
