/*
 * Runs a match state machine in which state changes are queued and then applied in the next
 * Update, so OnStateChanged listeners run on Unity's main thread. A state can have a list of
 * allowed next states. A state can also have one immediate follow-up state, which Transition
 * queues. A separate table records which states accept joining players. The selected map index is
 * tracked too, with -1 meaning no map, and a few static developer console commands are exposed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.DevCon;

namespace TalviNix
{
public class MatchManager : MonoBehaviour {
    public enum State {
        NONE,
        SETUP,
        VOTE,
        LOAD,
        INIT,
        READY,
        COUNTDOWN,
        PLAY,
        PAUSE,
        WAIT,
        END,
        RESET,
        DESYNC,
        RESYNC_LOAD,
        RESYNC_INIT
    }

    public MatchStateChangeHandler OnStateChanged;
    
    [HideInInspector]
    public State state;  // state that the match should be in
    [HideInInspector]
    public int selectedMapIndex = -1;

    public Action<int> selectMapCallback;
    
    /// <summary>
    /// Any caller fills this queue through SetState, and only Update empties it.
    /// </summary>
    Queue<State> _stateQueue = new Queue<State>();
    /// <summary>
    /// Maps a source state to the next states it allows; a state with no entry accepts any change.
    /// </summary>
    Dictionary<State, HashSet<State>> _stateTransitions = new Dictionary<State, HashSet<State>>();
    /// <summary>
    /// Holds one follow-up per source state, read by Transition and GetNextState.
    /// </summary>
    Dictionary<State, State> _immediateTransitions = new Dictionary<State, State>();
    /// <summary>
    /// The value is the late-join flag that IsStateJoinable reports.
    /// </summary>
    Dictionary<State, bool> _joinableStates = new Dictionary<State, bool>();

    // Use this for initialization
    void Awake() {
        DevConsole.Instance.RegisterProvider(this);
    }

    void Start() {
        GameManagers.Sound.GameManagerCheck();
    }

    void OnDestroy() {
        DevConsole.Instance.UnregisterProvider(this);
    }

    // Update is called once per frame
    void Update() {
        // Handle the queued state changes, need Unity API calls from the main thread
        // in case states send events like OnLoadScene, etc..
        while (_stateQueue.Count > 0) {
            // The loop runs until the queue is empty, so a state queued by an OnStateChanged
            // listener during this loop is applied in the same frame.
            _SetState(_stateQueue.Dequeue());
        }
    }

#region public_methods

    public void SetState(State state) {
        _stateQueue.Enqueue(state);
    }

    public void SelectMap(int index) {
        // The callback fires only on an actual change; selecting the current index again does
        // nothing.
        if (selectedMapIndex != index) {
            selectedMapIndex = index;
            if (selectMapCallback != null) {
                selectMapCallback(index);
            }
        }
    }

    public bool IsMapSelected() {
        return selectedMapIndex != -1;
    }

    /// <summary>
    /// Calls merge, so AddStateTransition(PLAY, PAUSE) followed by AddStateTransition(PLAY, END)
    /// allows both. Once PLAY has any entry, every other target from PLAY is rejected, for example
    /// WAIT.
    /// </summary>
    public void AddStateTransition(State state, params State[] nextStates) {
        HashSet<State> transitions = null;
        if (!_stateTransitions.TryGetValue(state, out transitions)) {
            transitions = new HashSet<State>();
            _stateTransitions.Add(state, transitions);
        }

        foreach (var s in nextStates) {
            if (!transitions.Contains(s)) {
                transitions.Add(s);
            }
        }
    }

    public void AddImmediateTransition(State sourceState, State destState) {
        // A later call for the same source replaces the earlier destination.
        _immediateTransitions[sourceState] = destState;
    }

    /// <summary>
    /// Looks up the follow-up of the current state without queueing it.
    /// </summary>
    public bool GetNextState(out State nextState) {
        return _immediateTransitions.TryGetValue(state, out nextState);
    }

    public void AddValidJoinableState(State state, bool lateJoin) {
        // Dictionary.Add throws if the state is already registered, so remove it first to change
        // its flag.
        _joinableStates.Add(state, lateJoin);
    }

    public void RemoveValidJoinableState(State state) {
        _joinableStates.Remove(state);
    }

    public bool IsStateJoinable(State state, out bool lateJoin) {
        lateJoin = false;
        return _joinableStates.TryGetValue(state, out lateJoin);
    }

    // triger an interal state transition
    public void Transition() {
        State nextState = State.NONE;
        // Nothing happens when the current state has no immediate transition; otherwise the change
        // waits for the next Update like any other.
        if (_immediateTransitions.TryGetValue(state, out nextState)) {
            SetState(nextState);
        }
    }

#endregion // public_methods

#region private_methods

    bool _ValidStateTransition(State nextState) {
        HashSet<State> nextStates = null;
        _stateTransitions.TryGetValue(state, out nextStates);
        // The check uses the state being left, not the one being entered.
        if (nextStates == null || nextStates.Contains(nextState)) {
            return true;
        }

        return false;
    }

    void _SetState(State state) {
        // A request for the current state is ignored silently, with no log and no event.
        if (this.state != state) {
            Debug.LogWarningFormat("[Match] Changing state from {0} to {1}", this.state, state);
            if (!_ValidStateTransition(state)) {
                Debug.LogErrorFormat("[Match] Invalid state change from {0} to {1}", this.state, state);
                return;
            }
            this.state = state;
            // The new state is assigned before listeners run, so they read the new value.
            OnStateChanged?.Invoke(this.state);
            // RESET clears the map choice directly, so selectMapCallback is not called for it.
            if (this.state == State.RESET) {
                selectedMapIndex = -1;
            }
        }
    }

#endregion // private_methods

#region debug

[ConsoleCmd]
    public static void ShowMatchState() {
        Debug.LogFormat("Match state:  {0}", GameManagers.Match.GetState());
    }

[ConsoleCmd]
    public static void ShowTimer() {
        Debug.LogFormat("Timer {0}", GameManagers.Match.Timer.GetCountdownTime());
    }

[ConsoleCmd]
    public static void SetMinionParamFloat(string minionName, string paramName, float value) {
        var minionParams = MatchMode.Parameters.GetMinion(minionName);
        if (minionParams != null) {
            var t = minionParams.GetType();
            var field = t.GetField(paramName);
            if (field != null && field.FieldType == typeof(float)) {
                field.SetValue(minionParams, value);
            }
            else {
                Debug.LogWarning("Could not find a float parameter named " + paramName);
            }
        }
    }

#endregion // debug

}
}
