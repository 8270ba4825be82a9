/*
 * Completes the objective once the assigned player's avatar reaches the configured state. The
 * avatar state is cached on assignment, and a coroutine checks it each frame.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TalviNix;

public class PlayerStateObjective : PlayerObjective
{
    // Members
    public AvatarState.State    state;
    
    private AvatarState         _avatarState;

    protected override void _OnPlayerAssigned()
    {
        base._OnPlayerAssigned();

        PlayerEntity playerEntity = PlayerEntity.GetPlayerEntity(_player);
        _avatarState = playerEntity.AvatarState;
        StartCoroutine(_WaitForState());
    }

    IEnumerator _WaitForState()
    {
        yield return new WaitUntil(() => _avatarState.CurrentState == state);
        IsCompleted = true;
    }
}
