/*
 * Gives each human-controlled avatar a respawn button, created hidden at registration and tied to
 * that player's Rewired input. The button appears when the avatar dies and the match mode allows a
 * respawn request. While the avatar is listed as dead, the button follows the body on screen, and
 * it is hidden when the avatar is alive again. Clicking requests the respawn, and unregistering
 * destroys the button.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace TalviNix.UI
{
	public class WidgetVikingRespawnButtons : HUDWidget
	{
		public GameObject respawnButtonPrefab;

		/// <summary>
		/// Dead avatars whose buttons are showing and must follow them each frame.
		/// </summary>
		List<AvatarState> _deadHeroes;
		Dictionary<AvatarState, RectTransform> _respawnButtons;

		protected override void Awake()
		{
			base.Awake();

			_deadHeroes = new List<AvatarState>();
			_respawnButtons = new Dictionary<AvatarState, RectTransform>();
		}

		private void Update()
		{
			for (int i = 0; i < _deadHeroes.Count; ++i)
			{
				if (_deadHeroes[i] == null)
					continue;

				// An avatar unregistered while still listed as dead has no button left, so it is
				// skipped.
				if (!_respawnButtons.TryGetValue(_deadHeroes[i], out RectTransform button))
					continue;

				// Viewport coordinates run from 0 to 1 like anchors. Setting both anchors to this
				// point makes the button track the root bone's screen position at any resolution.
				Vector2 pos = GameCamera.instance.Cam.WorldToViewportPoint(_deadHeroes[i].avatar.Geometry.rootBone.transform.position);
				button.anchorMin = pos;
				button.anchorMax = pos;
			}
		}

		public override void RegisterAvatarState(AvatarState avatarState)
		{
			base.RegisterAvatarState(avatarState);
			if (avatarState.player.isController && avatarState.player.character.RoomPlayer.IsHuman())
			{
				PlayerDescription description = avatarState.player.character.RoomPlayer.Description;
				if (description != null && respawnButtonPrefab)
				{
					GameObject respawnButton = Instantiate(respawnButtonPrefab, transform);
					RectTransform rectTransform = respawnButton.GetComponent<RectTransform>();
					GlyphInputModeOverride inputModeOverride = respawnButton.GetComponent<GlyphInputModeOverride>();
					if (inputModeOverride)
					{
						Rewired.Player rePlayer = ReInput.players.GetPlayer(avatarState.player.character.RoomPlayer.Description.localId);
						inputModeOverride.SetPlayer(rePlayer);
					}
					UnityEngine.UI.Button btn = respawnButton.GetComponent<UnityEngine.UI.Button>();
					btn.onClick.AddListener(() => OnHeroRespawn(avatarState));

                    UIButton spawnButton = respawnButton.GetComponent<UIButton>();
					spawnButton.SetInputPlayer(ReInput.players.GetPlayer(description.localId));

					respawnButton.SetActive(false);
					_respawnButtons.Add(avatarState, rectTransform);
					// Only avatars that got a button listen for state changes.
					avatarState.OnStateChanged += OnAvatarStateChanged;
				}
			}
		}

		public override void UnregisterAvatarState(AvatarState avatarState)
		{
			base.UnregisterAvatarState(avatarState);
			if (_respawnButtons.ContainsKey(avatarState))
			{
				if (_respawnButtons[avatarState].gameObject != null)
				{
					Destroy(_respawnButtons[avatarState].gameObject);
				}
				_respawnButtons.Remove(avatarState);
			}

			// Unsubscribes even when no handler was added; removing an absent delegate does
			// nothing.
			avatarState.OnStateChanged -= OnAvatarStateChanged;
		}

		void OnAvatarStateChanged(AvatarState avatarState)
		{
			switch (avatarState.CurrentState)
			{
				case AvatarState.State.Alive:
					// The Contains checks in both cases keep each avatar listed at most once.
					if (_deadHeroes.Contains(avatarState))
						_deadHeroes.Remove(avatarState);
					if (_respawnButtons.ContainsKey(avatarState))
						_respawnButtons[avatarState].gameObject.SetActive(false);
					break;
				case AvatarState.State.Dead:
					if (avatarState.isController && avatarState.player.character.RoomPlayer.IsHuman() && GameManagers.Match.Mode.CanRequestRespawn(avatarState) &&
						_respawnButtons.TryGetValue(avatarState, out RectTransform button))
					{
						button.gameObject.SetActive(true);
						if (!_deadHeroes.Contains(avatarState))
							_deadHeroes.Add(avatarState);
					}
					break;
			}
		}

		public void OnHeroRespawn(AvatarState state)
		{
			(state as HeroAvatarState).RequestRespawn();
			_deadHeroes.Remove(state);
		}
	}
}
