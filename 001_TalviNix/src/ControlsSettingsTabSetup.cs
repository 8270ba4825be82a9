/*
 * Shows one card per local Rewired player and lets the selected card be bound to a gamepad. Update
 * runs only while this tab is selected. When ManualControllerAssignment is false, it moves the
 * selection with the global Left and Right buttons and starts a poll on Submit. During a poll,
 * InputManager.AssignController is tried every frame until it returns a joystick. _EndPoll then
 * hides the guide and starts a realtime cooldown, after which the parent menu's selection and the
 * controls menu's closing are unlocked again. Card visuals are redrawn lazily through _dirtySlots
 * or directly from Rewired assignment events.
 */
using System;
using System.Collections;
using Rewired;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;
using Joystick = Rewired.Joystick;

namespace TalviNix
{
    public class ControlsSettingsTabSetup : ControllerSettingsMenuTab
    {
        /// <summary>
        /// Inspector-configured pieces of one card plus the Rewired player it shows; Setup fills
        /// player and id, and id equals the card's index in slots.
        /// </summary>
        [Serializable]
        public class PlayerSlot
        {
            public GameObject slotCard;
            public GameObject slotId;
            public Image portrait;
            public Image background;
            public Image highlight;
            public Rewired.Player player;
            [NonSerialized]
            public int id;
        }

        public GameObject assignGuide;

        /// <summary>
        /// Card look values read by _UpdateSlot: the inactive values apply when the card's player
        /// has no joystick, the assigned values when it has one, and activeCardScale replaces the
        /// scale of the selected card in either state.
        /// </summary>
        public float inactiveCardAlpha = 0.2f;
        public float inactiveCardScale = 0.8f;
        public float inactiveCardColorLerp = 0.5f;
        public float activeCardScale = 1.2f;
        public float assignedCardAlpha = 0.8f;
        public float assignedCardScale = 1f;

        public PlayerSlot[] slots;
        public GameObject controllerWidgetPrefab;

        /// <summary>
        /// Seconds of unscaled time after a pad is bound before selection and closing are unlocked
        /// and a new poll may start.
        /// </summary>
        public float pollEndWaitTime = 1.0f;

        /// <summary>
        /// -1 means no card is selected; the Left and Right buttons clamp it to 0..5, while
        /// SelectSlot stores the index as given.
        /// </summary>
        private int _selectedSlot = -1;
        private bool _dirtySlots;
        /// <summary>
        /// _polling is true only while waiting for a pad press; _pollingSession stays true through
        /// the cooldown that follows, so _StartPoll refuses a new poll until _WaitEndPoll clears
        /// it.
        /// </summary>
        private bool _polling;
        private bool _pollingSession;

        private void Update()
        {
            // Only the visible tab reacts to input or redraws; dirty flags raised in the meantime
            // are handled once this tab is selected again.
            if (ParentMenu.SelectedTabIdx != TabIdx)
            {
                return;
            }

            if (!InputManager.Instance.ManualControllerAssignment)
            {
                if (!_polling)
                {
                    // Example: from -1, Left gives Max(-2, 0) = 0 and Right gives Min(0, 5) = 0,
                    // so the first press of either one lands on the first card.
                    if (ReInput.players.SystemPlayer.GetButtonDown("UIGlobalLeft"))
                    {
                        _selectedSlot = Math.Max(_selectedSlot - 1, 0);
                        _dirtySlots = true;
                    }

                    if (ReInput.players.SystemPlayer.GetButtonDown("UIGlobalRight"))
                    {
                        _selectedSlot = Math.Min(_selectedSlot + 1, 5);
                        _dirtySlots = true;
                    }
                }

                // Submit with no card selected does nothing; otherwise it starts a poll, which
                // _StartPoll ignores while a poll or its cooldown is still running.
                if (ReInput.players.SystemPlayer.GetButtonDown("UIGlobalSubmit"))
                {
                    if (_selectedSlot != -1)
                    {
                        _StartPoll();
                        _dirtySlots = true;
                    }
                }
            }

            // While polling, the selected slot's player takes the pad whose button is pressed.
            if (_polling)
            {
                // A null result means no pad was taken this frame, so the check repeats on the
                // next frame.
                var joystick = InputManager.Instance.AssignController(slots[_selectedSlot].player);
                if (joystick != null) _JoystickAssigned(joystick);
            }

            // Redraws are batched here: handlers and setters only raise the flag, so every card is
            // refreshed at most once per frame.
            if (_dirtySlots)
            {
                _UpdateSlots();
            }
        }

        /// <summary>
        /// Pointer route for selecting a card. It is ignored during a poll, so the player being
        /// bound cannot change while the poll runs.
        /// </summary>
        public void SelectSlot(int idx)
        {
            if (_polling)
            {
                return;
            }
            _selectedSlot = idx;
            _dirtySlots = true;
        }

        public void AbortAssign()
        {
        }

        /// <summary>
        /// Binds card i to Rewired player i, so ReInput.players.Players needs at least slots.Length
        /// entries. Per-player add and remove events redraw that one card at once, while connect
        /// and disconnect events only mark every card dirty.
        /// </summary>
        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);
            assignGuide.SetActive(false);

            for (var i = 0; i < slots.Length; i++)
            {
                slots[i].id = i;
                slots[i].player = ReInput.players.Players[i];
                slots[i].player.controllers.ControllerAddedEvent += _ControllerAssigned;
                slots[i].player.controllers.ControllerRemovedEvent += _ControllerUnassigned;
                // The optional widget prefab is instantiated under each card.
                if(controllerWidgetPrefab)
                {
                    Instantiate(controllerWidgetPrefab, slots[i].slotCard.transform);
                }
                _UpdateSlot(slots[i]);
            }

            ReInput.ControllerConnectedEvent += _ControllerConnected;
            ReInput.ControllerDisconnectedEvent += _ControllerDisconnected;
        }

        /// <summary>
        /// Removes the per-player handlers that Setup added; slots whose player was never set are
        /// skipped.
        /// </summary>
        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);
            for (var i = 0; i < slots.Length; i++)
            {
                if (slots[i].player != null)
                {
                    slots[i].player.controllers.ControllerAddedEvent -= _ControllerAssigned;
                    slots[i].player.controllers.ControllerRemovedEvent -= _ControllerUnassigned;
                }
            }
        }

        private void _ControllerAssigned(ControllerAssignmentChangedEventArgs args)
        {
            // Events for players outside slots find no card and are ignored.
            var slot = Array.Find(slots, s => s.player == args.player);
            if (slot != null)
            {
                _UpdateSlot(slot);
            }
        }

        private void _ControllerUnassigned(ControllerAssignmentChangedEventArgs args)
        {
            var slot = Array.Find(slots, s => s.player == args.player);
            if (slot != null)
            {
                _UpdateSlot(slot);
            }
        }

        private void _ControllerConnected(ControllerStatusChangedEventArgs args)
        {
            _dirtySlots = true;
        }

        private void _ControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            _dirtySlots = true;
        }

        /// <summary>
        /// The joystick argument is not used, because AssignController has already made the
        /// binding; this only ends the poll.
        /// </summary>
        private void _JoystickAssigned(Joystick j)
        {
            _EndPoll();
        }

        private void _AssignController(int id)
        {
            if (_polling)
            {
                return;
            }
            if (id == _selectedSlot)
            {
                _StartPoll();
                _dirtySlots = true;
            }
        }

        /// <summary>
        /// Locks the parent menu's selection and the controls menu's closing, then shows the guide;
        /// _WaitEndPoll releases both locks after the cooldown.
        /// </summary>
        private void _StartPoll()
        {
            if (_polling || _pollingSession)
            
            {
                return;
            }
            _polling = true;
            _pollingSession = true;
            ParentMenu.FreezeSelection = true;
            Menu<ControlsSettingsMenu>.Instance.CanClose = false;
            assignGuide.SetActive(true);
        }

        /// <summary>
        /// Polling stops at once, but _pollingSession stays set and both locks stay on until the
        /// pollEndWaitTime wait finishes.
        /// </summary>
        private void _EndPoll()
        {
            _polling = false;
            assignGuide.SetActive(false);
            _dirtySlots = true;
            StartCoroutine(_WaitEndPoll());
        }

        private IEnumerator _WaitEndPoll()
        {
            yield return new WaitForSecondsRealtime(pollEndWaitTime);
            ParentMenu.FreezeSelection = false;
            Menu<ControlsSettingsMenu>.Instance.CanClose = true;
            _pollingSession = false;
            _dirtySlots = true;
        }

        private void _UpdateSlots()
        {
            for (var i = 0; i < slots.Length; i++)
            {
                _UpdateSlot(slots[i]);
            }

            _dirtySlots = false;
        }

        /// <summary>
        /// Card look depends on two things. A room player whose localId equals this Rewired
        /// player's id and who has a character supplies the portrait and colour. Whether the player
        /// has any joystick sets alpha, scale and tint. With no match, the colour stays gray and
        /// the slot id is shown in place of the portrait.
        /// </summary>
        private void _UpdateSlot(PlayerSlot slot)
        {
            var showPortrait = false;
            var color = Color.gray;
            if (GameManagers.Room != null)
            {
                var player = GameManagers.Room.FindLocalPlayer(lp => lp.Description.localId == slot.player.id);
                if (player != null)
                {
                    var pc = GameManagers.Characters.GetPlayerCharacter(player);
                    if (pc != null)
                    {
                        slot.portrait.sprite = pc.Parameters.portrait;
                        color = player.Description.color;
                        showPortrait = true;
                    }
                }
            }
            slot.highlight.gameObject.SetActive(_selectedSlot == slot.id);
            slot.slotId.SetActive(!showPortrait);
            slot.portrait.gameObject.SetActive(showPortrait);
            // Example with the default values: no joystick gives alpha 0.2 and scale 0.8, a bound
            // pad gives alpha 0.8 and scale 1, and selecting the card raises either scale to 1.2.
            // With no joystick the background sits halfway between the player colour and gray.
            if (slot.player.controllers.joystickCount == 0)
            {
                slot.slotCard.GetComponent<CanvasGroup>().alpha = inactiveCardAlpha;
                slot.slotCard.transform.localScale = Vector3.one * inactiveCardScale;
                slot.portrait.color = Color.gray;
                slot.background.color = Color.Lerp(color, Color.gray, 0.5f);
            }
            else
            {
                var j = slot.player.controllers.Joysticks[0];
                slot.slotCard.GetComponent<CanvasGroup>().alpha = assignedCardAlpha;
                slot.slotCard.transform.localScale = Vector3.one * assignedCardScale;
                slot.portrait.color = Color.white;
                slot.background.color = color;
            }

            if (_selectedSlot == slot.id)
            {
                slot.slotCard.transform.localScale = Vector3.one * activeCardScale;
            }
        }
    }
}
