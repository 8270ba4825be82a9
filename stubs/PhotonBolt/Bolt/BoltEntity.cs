// Stand-in for Bolt's BoltEntity: the component that makes a GameObject a networked entity with a state, an owner and a controller.
using System.Collections.Generic;
using Bolt;
using BoltInternal;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
    object _state;
    List<Command> _commands;

    /// <summary>The token the entity was instantiated with.</summary>
    public IProtocolToken AttachToken { get; internal set; }

    public bool IsAttached { get; internal set; }

    /// <summary>True on the peer that instantiated the entity.</summary>
    public bool IsOwner { get; internal set; }

    internal bool hasControl;
    internal BoltConnection controller;
    /// <summary>The number the entity is known by on every peer.</summary>
    internal int networkId;
    internal int prefabId;

    /// <summary>The entity's state, created as the compiled class for TState on first use.</summary>
    public TState GetState<TState>()
    {
        if (_state == null)
        {
            _state = NetworkState.Create(typeof(TState));
            ((NetworkState)_state).entity = this;
        }
        return (TState)_state;
    }

    /// <summary>The owner takes control: it simulates the controller and executes the commands.</summary>
    public void TakeControl()
    {
        if (!IsOwner)
        {
            Debug.LogError("Bolt: only the owner can take control of " + name);
            return;
        }
        BoltConnection previous = controller;
        hasControl = true;
        controller = null;
        BoltCore.ControlChanged(this, previous);
    }

    /// <summary>Hands control to a remote peer, whose commands arrive over its connection.</summary>
    public void AssignControl(BoltConnection connection)
    {
        BoltConnection previous = controller;
        hasControl = false;
        controller = connection;
        BoltCore.ControlChanged(this, previous);
    }

    /// <summary>Queues a command for execution at the next poll; only the controlling peer queues.</summary>
    public void QueueInput(Command command)
    {
        if (!hasControl)
        {
            Debug.LogError("Bolt: " + name + " is not controlled here, its input is dropped");
            return;
        }
        if (_commands == null)
        {
            _commands = new List<Command>();
        }
        _commands.Add(command);
    }

    internal NetworkState State
    {
        get { return _state as NetworkState; }
    }

    /// <summary>A command that arrived from the connection controlling the entity, for the next poll.</summary>
    internal void ReceiveCommand(Command command)
    {
        if (_commands == null)
        {
            _commands = new List<Command>();
        }
        _commands.Add(command);
    }

    internal Command[] TakeCommands()
    {
        if (_commands == null || _commands.Count == 0)
        {
            return new Command[0];
        }
        Command[] commands = _commands.ToArray();
        _commands.Clear();
        return commands;
    }
}
