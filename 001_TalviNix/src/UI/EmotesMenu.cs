/*
 * Emote picker for one room player: it reuses the prefab as the first option, clones it for the
 * rest, binds the back button to that player's input, and sends the chosen index to the room
 * before closing.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace TalviNix.UI
{
    public class EmotesMenu : SimpleMenu<EmotesMenu>
	{
        [Header("References")]
        public GameObject parentPanel;
        public EmotesContextConfig emoteOptions;
		public EmoteOption emotePrefab;
		public UIButton backBtn;

        private IGameRoomPlayer _submittingPlayer;

		private List<EmoteOption> _initialisedEmotes;
        private Player _inputPlayer;

		protected override void Awake()
		{
			base.Awake();

			_initialisedEmotes = new List<EmoteOption>();
			// The prefab itself is slot 0 and is kept across setups.
			_initialisedEmotes.Add(emotePrefab);
		}

        public void SelfSetup(IGameRoomPlayer gameRoomPlayer)
		{
            // Clones from earlier setups are destroyed, keeping slot 0.
            for(int c = 1; c < _initialisedEmotes.Count; ++c)
            {
				Destroy(_initialisedEmotes[c].gameObject);
            }
            if(_initialisedEmotes.Count > 1) _initialisedEmotes.RemoveRange(1, _initialisedEmotes.Count - 1);

            // Returning here also leaves _submittingPlayer as it was from any earlier setup.
            if(emoteOptions == null || emoteOptions.emotes.Length == 0) return;

			// When the local input player is found, the back button listens to that player's back
			// action; otherwise it uses the global back action.
			_inputPlayer = ReInput.players.GetPlayer(gameRoomPlayer.Description.localId);
			if(_inputPlayer != null)
			{
				backBtn.SetInputPlayer(_inputPlayer);
				backBtn.systemPlayer = false;
				backBtn.submitAction = "UIPlayerBack";
			}
			else
			{
				backBtn.systemPlayer = true;
				backBtn.submitAction = "UIGlobalBack";
			}

            _initialisedEmotes[0].Setup(emoteOptions.emotes[0], 0);
			// Removing before adding keeps repeated setups from stacking handlers on the reused
			// slot; the clones are new each time.
			_initialisedEmotes[0].OnSelect -= OnEmoteSelect;
			_initialisedEmotes[0].OnSelect += OnEmoteSelect;
			for(int i = 1; i < emoteOptions.emotes.Length; ++i)
			{
                var newEmote = Instantiate(emotePrefab, emotePrefab.transform.parent);
				_initialisedEmotes.Add(newEmote);
				_initialisedEmotes[i].Setup(emoteOptions.emotes[i], i);
				_initialisedEmotes[i].OnSelect += OnEmoteSelect;
			}
            _submittingPlayer = gameRoomPlayer;
		}

		public void OnEmoteSelect(int emoteIdx)
		{
            // A selection made before any completed setup is ignored.
            if(_submittingPlayer == null) return;

            GameManagers.Room.TriggerPlayerEmote(_submittingPlayer, emoteIdx);

            OnBackPressed();
		}
	}
}
