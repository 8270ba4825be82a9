/*
 * Marks a zone the player can interact with. Entering or leaving with a collider tagged Player
 * flips IsTriggered, whose setter tracks the current trigger, fires enter and exit events, and
 * shows or hides the hint on the halls menu. Pressing the interact action on Rewired player 0
 * while inside fires onPlayerInteract once per stay. Use clears the triggered state as if the
 * player had left.
 */
using Rewired;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.Progression {
    /// <summary>
    /// Represents a trigger zone where the user can interact with teleporters, sacrifice altars, etc.
    /// </summary>
    public class InteractionTrigger : MonoBehaviour {
        /// <summary>
        /// Set by the last trigger entered. Any trigger that goes untriggered sets it to null.
        /// </summary>
        public static InteractionTrigger CurrentInteractionTrigger { get; protected set; }

        public string interactAction = "SpecialAttack";

        [Header("Events")]
        public UnityEvent onPlayerEnter;
        public UnityEvent onPlayerExit;
        public UnityEvent onPlayerInteract;

        [Header("Parameters")]
        public bool showHint = true;
        public string hintMessage = "Interact";
        public Transform hintLocationOverride;

        private bool _triggered;
        private bool _interacted;
        private Player _player;

        // Properties
        public bool IsTriggered {
            get => _triggered;
            protected set {
                // Setting the same value again does nothing, so events and the hint fire only on
                // real changes.
                if (_triggered == value) {
                    return;
                }

                _triggered = value;

                if (value) {
                    CurrentInteractionTrigger = this;
                    onPlayerEnter.Invoke();
                    if (showHint && Menu<HallsOfValhallaMenu>.Instance) {
                        Menu<HallsOfValhallaMenu>.Instance.DisplayInteractionHint(this);
                    }
                } else {
                    CurrentInteractionTrigger = null;
                    onPlayerExit.Invoke();
                    // Leaving re-arms interaction for the next visit.
                    _interacted = false;
                    if (showHint && Menu<HallsOfValhallaMenu>.Instance ) {
                        Menu<HallsOfValhallaMenu>.Instance.DisplayInteractionHint(null);
                    }
                }
            }
        }

        // Methods
        public void Use() {
            IsTriggered = false;
        }

        private void Awake() {
            // Input is hooked only when Rewired has players and an action name is set; otherwise
            // this trigger never receives interact presses.
            if ( ( ReInput.players != null ) && ( ReInput.players.allPlayerCount > 0 ) && !string.IsNullOrEmpty(interactAction) ) {
                _player = ReInput.players.GetPlayer(0);
                _player.AddInputEventDelegate(_OnInteract, UpdateLoopType.Update, interactAction);
            }

            if (hintLocationOverride == null) {
                // This makes hintLocationOverride non-null after Awake.
                hintLocationOverride = transform;
            }
        }

        private void OnTriggerEnter(Collider other) {
            // A disabled trigger ignores enter, exit and input, so its state stays as it was when
            // it was disabled.
            if (!enabled) {
                return;
            }
            if (other.CompareTag("Player")) {
                IsTriggered = true;
            }
        }

        private void OnTriggerExit(Collider other) {
            if (!enabled) {
                return;
            }
            if (other.CompareTag("Player")) {
                IsTriggered = false;
            }
        }

        private void _OnInteract(InputActionEventData obj) {
            if (!enabled) {
                return;
            }

            // Presses made during a pause are dropped, not saved for later.
            if (HallsOfValhallaMenu.IsPaused) {
                return;
            }
            if (obj.GetButtonDown() && IsTriggered && !_interacted) {
                _interacted = true;
                onPlayerInteract.Invoke();
            }
        }

        private void OnDisable() {
            if (CurrentInteractionTrigger == this) {
                CurrentInteractionTrigger = null;
            }
        }

        private void OnDestroy() {
            // This removes only the input delegate this trigger added on Rewired player 0.
            _player?.RemoveInputEventDelegate(_OnInteract);
        }
    }
}
