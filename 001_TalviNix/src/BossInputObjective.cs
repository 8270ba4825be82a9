/*
 * Completes a tutorial objective the first time the boss controller raises the configured avatar
 * event. The handler is attached to the shared BossController instance when a player is assigned
 * and detached in _Finish, so the subscription lasts only while the objective runs.
 */
using UnityEngine;

using TalviNix;

public class BossInputObjective : PlayerObjective
{
    // Members
    public BossAvatar.AvatarEvent   eventId;
    public float                    holdTime;

    protected BossController    _controller;

    protected override void Awake()
    {
        base.Awake();

        _controller = null;
    }

    protected override void _OnPlayerAssigned()
    {
        base._OnPlayerAssigned();

        _controller = BossController.instance;
        if (_controller)
        {
            _controller.OnControllerEvent += _OnControllerEvent;
        }
    }

    void _OnControllerEvent(int id, IEventData eventData)
    {
        // Events with other ids are ignored; any event with the matching id completes the
        // objective, since the switch has only a default branch.
        if (id == (int)eventId)
        {
            bool keepGoing = false;
            switch(eventId)
            {
                default:
                    keepGoing = true;
                break;
            }

            if(keepGoing)
            {
                IsCompleted = true;
            }
        }
    }

    protected override void _Finish()
    {
        base._Finish();

        if(_controller)
        {
            _controller.OnControllerEvent -= _OnControllerEvent;
            _controller = null;
        }
    }
}
