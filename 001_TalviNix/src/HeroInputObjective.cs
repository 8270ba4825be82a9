/*
 * Completes a tutorial objective when the assigned hero's controller raises the configured avatar
 * event, optionally held for holdTime seconds. The handler is attached to the controller of the
 * player's character on assignment and detached in _Finish.
 */
using UnityEngine;

using TalviNix;
using TalviNix.Utils;

public class HeroInputObjective : PlayerObjective
{
    // Members
    public HeroAvatar.AvatarEvent   eventId;
    public float                    holdTime;

    protected HeroController    _controller;
    private float _eventStartTime;
    private bool _trackingEvent;

    protected override void Awake()
    {
        base.Awake();

        _controller = null;
    }


    protected override void _OnPlayerAssigned()
    {
        base._OnPlayerAssigned();

        _controller = HeroController.Get(GameManagers.Characters.GetPlayerCharacter(_player));
        if (_controller)
        {
            _controller.OnControllerEvent += _OnControllerEvent;
        }
        // Clears any earlier hold so timing starts afresh for the newly assigned player.
        _trackingEvent = false;
    }

    void _OnControllerEvent(int id, IEventData eventData)
    {
        if (id == (int)eventId)
        {
            bool keepGoing = false;
            // Movement and evade events count only with a non-zero direction, and a zero vector
            // with the matching id breaks the hold. Every other matching event counts as it is.
            switch(eventId)
            {
                case HeroAvatar.AvatarEvent.VelocityUpdate:
                    if((eventData as Vector2EventData).value != Vector2.zero)
                    {
                        keepGoing = true;
                    }
                break;
                case HeroAvatar.AvatarEvent.Evade:
                    if((eventData as Vector2EventData).value != Vector2.zero)
                    {
                        keepGoing = true;
                    }
                break;
                default:
                    keepGoing = true;
                break;
            }

            if(keepGoing)
            {
                if(!_trackingEvent)
                {
                    _eventStartTime = Time.time;
                    _trackingEvent = true;
                }

                // Elapsed time is checked only when a counting event arrives. Example: with
                // holdTime 1.5 and a first event at t=10, an event at t=11.2 does nothing and one
                // at t=11.6 completes. A zero holdTime completes on the first counting event.
                if( holdTime != 0 )
                {
                    if(Time.time - _eventStartTime >= holdTime)
                    {
                        IsCompleted = true;
                    }
                }
                else
                {
                    IsCompleted = true;
                }
            }
            else
            {
                _trackingEvent = false;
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
