/*
 * Pauses the game and asks each player whose controller was disconnected to claim one, one slot
 * card at a time. _UpdateSlots builds a card for each such player. OnUpdate polls
 * InputManager.AssignController for the current card and moves to the next one when it succeeds.
 * After the last card, the menu closes after closeTime seconds of unscaled time. A new disconnect
 * rebuilds the cards from the start. Back removes the waiting players from the room.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Game;

namespace TalviNix
{
	public class ControllerAssignMenu : UI.SimpleMenu<ControllerAssignMenu>
	{
        [Serializable]
        public struct PortraitOverride
        {
            public int avatarId;
            public PlayerFaction faction;
            public Sprite sprite;
        }

        public GameObject playerSlotCard;
        public UIButton _backButton;
        [Space]
        public PortraitOverride[] portraitOverrides;

        /// <summary>
        /// Cards waiting for their turn use the inactive alpha and scale, the card being assigned
        /// uses full alpha and activeCardScale, and finished cards use the assigned values.
        /// </summary>
        public float inactiveCardAlpha = 0.2f;
		public float inactiveCardScale = 0.8f;
        public float inactiveCardColorLerp = 0.5f;
        public float activeCardScale = 1.2f;
        public float assignedCardAlpha = 0.8f;
        public float assignedCardScale = 1f;

		public SoundManager.UIEvent assignEvent = SoundManager.UIEvent.Join;
        public float closeTime = 0.5f;

	    //Slots
	    List<PlayerSlot> _slots = new List<PlayerSlot>();
		/// <summary>
		/// Index into _slots of the card now being assigned, or -1 when none is.
		/// </summary>
		int _currentAssignSlot = -1;

	    class PlayerSlot
	    {
	        public GameObject slotCard;
	        public Player player;
	        public Image portrait;
	        public Image background;
	        public GameObject check;
	    }

	    public override void OnActivate()
	    {
	        base.OnActivate();
            List<Player> p = new List<Player>();
            // The back button gets the list of players who are playing.
            foreach (Player player in ReInput.players.Players)
            {
                if (player.isPlaying)
                {
                    p.Add(player);
                }
                _backButton.SetInputPlayers(p);
            }

            // Pauses the game; OnDeactivate unpauses it.
            GameStateManager.Instance.IsPaused = true;

	        InputManager.Instance.OnPlayerControllerDisconnected += _OnPlayerControllerDisconnected;
	        _UpdateSlots();
	    }

	    protected override void OnDestroy()
	    {
	        base.OnDestroy();
	        // The disconnect handler is removed only on destroy, so it keeps rebuilding slots
	        // while the menu is hidden.
	        InputManager.Instance.OnPlayerControllerDisconnected -= _OnPlayerControllerDisconnected;
	    }

	    private void _UpdateSlots()
	    {
			foreach (PlayerSlot p in  _slots)
			{
				// The template card is reused as the first slot, so only its clones are destroyed.
				if (p.slotCard != playerSlotCard)
				{
					Destroy(p.slotCard);
				}
			}
			_slots.Clear();
			// The first player reuses the template card. card is set to null at the end of each
			// pass, so every later player gets a clone under the same parent.
			GameObject card = playerSlotCard;
			foreach (Player p in InputManager.Instance.DisconnectedControllerPlayers)
			{
				if (card == null)
				{
					card = Instantiate(playerSlotCard, playerSlotCard.transform.parent);
				}

				card.GetComponent<CanvasGroup>().alpha = inactiveCardAlpha;
				card.transform.localScale = Vector3.one * inactiveCardScale;

				var ps = new PlayerSlot()
				{
					slotCard = card,
					player = p
				};
				_slots.Add(ps);

			    // Room players are matched to Rewired players by localId == player id. The
			    // portrait is only replaced when a character exists.
			    var lp = GameManagers.Room.FindLocalPlayer(roomPlayer => roomPlayer.Description.localId == p.id);
			    ps.portrait = card.transform.Find("Avatar").GetComponent<Image>();
			    ps.background = card.transform.Find("Background").GetComponent<Image>();
			    ps.check = card.transform.Find("Check").gameObject;
			    ps.check.SetActive(false);
			    if (lp != null)
			    {
			        var pc = GameManagers.Characters.GetPlayerCharacter(lp);
			        if (pc != null)
			        {
			            ps.portrait.sprite = pc.Parameters.characterImage;
			        }
			    }
			    _SetCardColors(ps, false);

				card = null;
			}

			// Resetting to -1 first means _SetCurrentSlot(0) marks no earlier card as assigned and
			// plays no sound.
			_currentAssignSlot = -1;
			_SetCurrentSlot(0);
		}

	    private void _SetCardColors(PlayerSlot slot, bool active)
	    {
	        slot.portrait.color = active ? Color.white : Color.gray;
	        var lp = GameManagers.Room.FindLocalPlayer(roomPlayer => roomPlayer.Description.localId == slot.player.id);
	        if (lp != null)
	        {
	            var c = lp.Description.color;
	            // An inactive background blends the player colour toward gray by
	            // inactiveCardColorLerp; at 0.5 it sits halfway between the two.
	            slot.background.color = active ? c : Color.Lerp(c, Color.gray, inactiveCardColorLerp);
	        }
	    }

		private void _SetCurrentSlot(int idx)
		{
			// The card being left is shown as assigned, with its check mark and the assign sound.
			if (_currentAssignSlot != -1)
			{
				_slots[_currentAssignSlot].slotCard.GetComponent<CanvasGroup>().alpha = assignedCardAlpha;
				_slots[_currentAssignSlot].slotCard.transform.localScale = Vector3.one * assignedCardScale;
				_slots[_currentAssignSlot].check.SetActive(true);
				SoundManager.Play(assignEvent);
			}
			_currentAssignSlot = idx;
			if (idx != -1)
			{
				_slots[_currentAssignSlot].slotCard.GetComponent<CanvasGroup>().alpha = 1f;
				_slots[_currentAssignSlot].slotCard.transform.localScale = Vector3.one * activeCardScale;
			    _SetCardColors(_slots[_currentAssignSlot], true);
			}
		}

	    protected override void OnUpdate()
	    {
	        base.OnUpdate();

			if (_slots.Count == 0 || _currentAssignSlot == -1)
			{
				return;
			}
			// A non-null result means a controller was just assigned to this card's player.
			if (InputManager.Instance.AssignController(_slots[_currentAssignSlot].player) != null)
			{
				var idx =_currentAssignSlot + 1;
				// With three cards, finishing index 2 gives idx 3, which equals the count. That
				// marks the last card as assigned and starts the delayed close.
				if (idx == _slots.Count)
				{
					_SetCurrentSlot(-1);
					StartCoroutine(_WaitClose());
				}
				else
				{
					_SetCurrentSlot(idx);
				}
			}
	    }

		public override void OnDeactivate()
		{
            GameStateManager.Instance.IsPaused = false;
            base.OnDeactivate();
		}

	    private IEnumerator _WaitClose()
	    {
	        // Uses unscaled time, so the delay runs while the game is paused.
	        yield return new WaitForSecondsRealtime(closeTime);
	        Hide();
	    }

	    private void _OnPlayerControllerDisconnected(Player p, Joystick j)
	    {
	        _UpdateSlots();
	    }

	    public override void OnBackPressed()
	    {
			// Turns off manual assignment and makes every waiting player leave the room before the
			// delayed close.
			InputManager.Instance.ManualControllerAssignment = false;
			foreach (PlayerSlot player in _slots)
			{
				var lp = GameManagers.Room.FindLocalPlayer(p => p.Description.localId == player.player.id);
				if (lp != null) {
					GameManagers.Room.PlayerLeave(lp);
				}
			}
			StartCoroutine(_WaitClose());
        }

	    public void GoToMenu()
        {
			InputManager.Instance.ManualControllerAssignment = false;
			GameState<GameStateMenu>.Activate();
        }
	}
}
