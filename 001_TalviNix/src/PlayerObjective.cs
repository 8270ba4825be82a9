/*
 * Tracks one objective through None, Assigned, Completed and Failed. Assigning a player moves it
 * to Assigned, runs every child PlayerConfigurator's Apply, enables the conditions and shows a HUD
 * panel. Completing or failing is accepted only from Assigned, and then disables the conditions
 * and terminates the configurators. Clearing the player returns to None and drops the fail cause.
 * Conditions report back through their objective reference, which Awake fills in.
 */
using UnityEngine;

namespace TalviNix {
    public class PlayerObjective : MonoBehaviour {
        public enum State {
            None = 0,
            Assigned,
            Completed,
            Failed
        }

        [Header("HUD")]
        public RectTransform container;
        public PlayerObjectivePanel panel;
        public string objectiveTextId;

        public ObjectiveCondition[] conditions;

        protected IGameRoomPlayer _player;
        public IGameRoomPlayer Player {
            get { return _player; }
            set {
                _player = value;
                // Assigning a non-null player reruns _OnPlayerAssigned even from Completed or
                // Failed, resetting the state to Assigned.
                if (_player != null) {
                    _state = State.Assigned;
                    _OnPlayerAssigned();
                }
                else {
                    _state = State.None;
                    _failCondition = null;
                }
            }
        }

        public bool IsCompleted {
            get { return _state == State.Completed; }
            protected set {
                // Only an Assigned objective completes; later sets are ignored, so completion
                // happens once.
                if (_state == State.Assigned) {
                    _state = State.Completed;
                    if (_hudPanel) {
                        _hudPanel.Complete();
                    }

                    _Finish();
                }
            }
        }

        public bool IsFailed {
            get { return _state == State.Failed; }
            set {
                if (_state == State.Assigned) {
                    _state = State.Failed;
                    _Finish();
                }
            }
        }

        public bool IsFinished {
            get { return _state == State.Completed || _state == State.Failed; }
        }

        protected State _state = State.None;

        protected ObjectiveCondition _failCondition;
        public ObjectiveCondition FailCondition {
            get { return _failCondition; }
            set {
                _failCondition = value;
            }
        }

        protected PlayerObjectivePanel _hudPanel;

        protected virtual void Awake() {
            // Clearing the player first leaves the state at None and the conditions off until a
            // player is assigned.
            Player = null;

            for (var i = 0; i < conditions.Length; ++i) {
                conditions[i].objective = this;
                conditions[i].enabled = false;
            }
        }

        protected virtual void _OnPlayerAssigned() {
            var configurators = GetComponentsInChildren<PlayerConfigurator>();
            foreach (var configurator in configurators) {
                configurator.Apply(Player);
            }

            for (var i = 0; i < conditions.Length; ++i) {
                conditions[i].enabled = true;
            }

            if (panel) {
                if (container) {
                    // With a container, a fresh copy of the panel is parented into it, keeping its
                    // local layout; without one, the scene panel itself is reused.
                    _hudPanel = Object.Instantiate(panel);
                    _hudPanel.transform.SetParent(container, false);
                }
                else {
                    _hudPanel = panel;
                }

                _hudPanel.Activate(objectiveTextId);
            }
        }

        protected virtual void _Finish() {
            // IsCompleted calls the panel's Complete before reaching here; the reference is then
            // dropped.
            _hudPanel = null;

            for (var i = 0; i < conditions.Length; ++i) {
                conditions[i].enabled = false;
            }

            var configurators = GetComponentsInChildren<PlayerConfigurator>();
            foreach (var configurator in configurators) {
                configurator.Terminate();
            }
        }
    }
}
