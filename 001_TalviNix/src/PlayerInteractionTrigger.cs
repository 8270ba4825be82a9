/*
 * Lets the player interact with an object by standing in its trigger volume and pressing an input
 * action. Entering raises the enter events and shows a hint. The action, read from input player 0,
 * fires onPlayerInteract once per stay unless repeatingInteraction is set. A static stack shared
 * by all instances keeps only the most recently entered of overlapping triggers active, and hands
 * control back to an earlier one when the active one is left.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Rewired;

using TalviNix.Game;
using TalviNix;

public class PlayerInteractionTrigger : MonoBehaviour
{
    public event Action<PlayerInteractionTrigger>   OnPreTriggerEvent;

    public string       interactAction = "SpecialAttack";
    [Header("Parameters")]
    public bool         repeatingInteraction;
    public bool         showHint = true;
    public string       hintMessage = "Interact";
    public Transform    hintLocationOverride;
    [Header("Events")]
    public UnityEvent   onPlayerEnter;
    public UnityEvent   onPlayerExit;
    public UnityEvent   onPlayerInteract;

    Player              _player;
    PlayerCollision     _interactingPlayerCollision;
    bool                _triggered;
    bool                _interacted;
    bool                _deactivatedByStack;

    int                 _hintId;

    /// <summary>
    /// Holds the triggers the player overlaps, in entry order: the last entry is active, and
    /// earlier ones wait with _deactivatedByStack set.
    /// </summary>
    static List<PlayerInteractionTrigger>                   s_interactionStack;

    /// <summary>
    /// Getting notified when the player enters in contact with the trigger.
    /// </summary>
    public bool IsTriggered
    {
        get
        {
            return _triggered;
        }

        protected set
        {
            // Events and the hint fire only on a real change, so assigning the same value twice
            // does nothing.
            if (_triggered == value)
                return;

            _triggered = value;

            if (value)
            {
                OnPreTriggerEvent?.Invoke(this);

                onPlayerEnter.Invoke();
                WidgetInteractions.Instance.ShowInteractionHint(hintLocationOverride, hintMessage, out _hintId);
            }
            else
            {
                onPlayerExit.Invoke();
                // Resetting here allows one more interaction on the next entry, even without
                // repeatingInteraction.
                _interacted = false;

                WidgetInteractions.Instance.HideInteractionHint(_hintId);
            }
        }
    }

    /// <summary>
    /// Ends the interaction from outside: the exit events fire and the hint hides. The input
    /// delegate stays registered, but _OnInteract ignores presses until IsTriggered is true again.
    /// </summary>
    public void Use()
    {
        IsTriggered = false;
    }

    void Awake()
    {
        if (hintLocationOverride == null)
        {
            hintLocationOverride = transform;
        }

        _interactingPlayerCollision = null;

        if (s_interactionStack == null)
        {
            s_interactionStack = new List<PlayerInteractionTrigger>();
        }
    }


    void OnTriggerEnter(Collider other)
    {
        if (!enabled)
            return;

        if (other.CompareTag("Player"))
        {
            // Only the first player collider is kept; GetInteractingPlayer reads its owner.
            if (_interactingPlayerCollision == null)
                _interactingPlayerCollision = other.GetComponent<PlayerCollision>();

            IsTriggered = true;

            // Input is bound only when the input system has players and an action name is set;
            // without it the trigger still raises its enter and exit events.
            if (ReInput.players != null && ReInput.players.allPlayerCount > 0 && !string.IsNullOrEmpty(interactAction))
            {
                _player = ReInput.players.GetPlayer(0);
                _player.AddInputEventDelegate(_OnInteract, Rewired.UpdateLoopType.Update, interactAction);
            }

            // Drops destroyed entries and any earlier copy of this trigger, then deactivates every
            // remaining one so only this trigger reacts.
            s_interactionStack.RemoveAll(t => t == null || t == this);
            foreach (var trigger in s_interactionStack)
            {
                trigger.OnStackOverlap();
            }
            s_interactionStack.Add(this);
            _deactivatedByStack = false;
        }
    }

    void OnStackOverlap()
    {
        _deactivatedByStack = true;
        IsTriggered = false;
        if (_player != null)
        {
            _player.RemoveInputEventDelegate(_OnInteract);
        }
    }

    public void RemoveFromStack()
    {
        s_interactionStack.Remove(this);
        if (_player != null)
        {
            _player.RemoveInputEventDelegate(_OnInteract);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!enabled)
            return;

        if (other.CompareTag("Player"))
        {
            // A trigger already pushed down by another one only leaves the stack; the active
            // trigger keeps its state.
            if (_deactivatedByStack)
            {
                s_interactionStack.Remove(this);
                _deactivatedByStack = false;
                return;
            }

            // Keeps only the triggers still waiting, then re-enters the newest of them with the
            // same collider so its hint and input come back. Example: enter A, then B, then leave
            // B, and A is entered again.
            s_interactionStack.RemoveAll(t => t == null || !t._deactivatedByStack || t == this);
            var trigger = s_interactionStack.FindLast(t => t._deactivatedByStack);
            if (trigger)
            {
                trigger.OnTriggerEnter(other);
            }

            IsTriggered = false;
            if (_player != null)
            {
                _player.RemoveInputEventDelegate(_OnInteract);
            }
        }
    }

    void _OnInteract(InputActionEventData obj)
    {
        if (!enabled)
            return;

        if (GameStateManager.Instance.IsPaused)
        {
            return;
        }

        if (obj.GetButtonDown() && IsTriggered)
        {
            // Fires once per stay; repeatingInteraction allows every press while triggered.
            if (_interacted == false || repeatingInteraction)
            {
                _interacted = true;
                onPlayerInteract.Invoke();
            }
        }
    }

    private void OnDestroy()
    {
        IsTriggered = false;
        RemoveFromStack();
    }

    public PlayerEntity GetInteractingPlayer()
    {
        if (_interactingPlayerCollision != null)
        {
            return _interactingPlayerCollision.owner.player;
        }

        return null;
    }
}
