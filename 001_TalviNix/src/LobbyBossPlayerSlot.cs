/*
 * Drives the boss-faction slot in the lobby menu. The panel's back, submit and value-change events
 * are wired when NavigablePanel is assigned, and per-frame input arrives through
 * _ProcessSlotActions. Assigning a player syncs the panel with the ready state and arms
 * _panelReady two frames later, so the boss-info button only works after that delay. The avatar
 * model loads in a coroutine that is restarted on each DisplayAvatar call. The boss info menu is
 * closed whenever the player leaves, becomes ready or presses back.
 */
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class LobbyBossPlayerSlot : LobbyPlayerSlot
	{
		#region Parameters
		[Header("Input Actions")]
		public string submitAction = "UIPlayerSubmit";
		public string selectNextAction = "UIPlayerRight";
		public string selectPrevAction = "UIPlayerLeft";
		public string backAction = "UIPlayerBack";

		/// <summary>
		/// Input action name checked in _ProcessSlotActions to open the boss info menu through the
		/// parent LobbyMenu.
		/// </summary>
		public string showBossInfoPanel = "BossPrimaryAttack";

		[Header("FX")]
		public ParticleSystem changeCharFx;
		public ParticleSystem LeaveFx;

		[Header("Emotes")]
		public float emoteSendingCooldown = 3.0f;
		#endregion

		#region UnityCallbacks


		#endregion

		#region Fields
		/// <summary>
		/// Running geometry load, kept so DisplayAvatar can stop it before starting another one.
		/// </summary>
		private Coroutine _geoLoadRoutine;
		private AnimatorEventReceiver _eventReceiver;

		private bool _coinDown;

		private bool _ready;

		/// <summary>
		/// False from each player assignment until the WaitOneFrame callback runs; gates the
		/// boss-info button.
		/// </summary>
		private bool _panelReady;
		#endregion

		#region Properties
		public override UIPlayerNavigablePanel NavigablePanel
		{
			get { return base.NavigablePanel; }
			// The panel starts hidden and not navigable; UpdateReady makes it visible once a
			// player is set.
			set
			{
				base.NavigablePanel = value;

				NavigablePanel.OnBack += _OnActionBack;
				NavigablePanel.OnSubmit += _OnActionSubmit;
				NavigablePanel.OnValueChange += _OnValueChange;

				NavigablePanel.Visible = false;
				NavigablePanel.Navigable = false;
			}
		}

		public override PlayerFaction PlayerFaction => PlayerFaction.BOSS;
		#endregion                                          

		#region Constructor

		#endregion

		#region Methods
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Panel 0 cycles the avatar and panel 1 cycles the gadget, with the sign of direction
		/// choosing next or previous; a zero direction or any other panel id does nothing. For
		/// example (1, -1) calls PreviousGadget.
		/// </summary>
		private void _OnValueChange(int panelId, int direction)
		{
			if (!Menu<LobbyMenu>.Instance.IsActive)
				return;

			if (panelId == 0)
			{
				if (direction > 0)
				{
					NextAvatar();
				}
				else if (direction < 0)
				{
					PreviousAvatar();
				}
			}
			else if (panelId == 1)
			{
				if (direction > 0)
				{
					NextGadget();
				}
				else if (direction < 0)
				{
					PreviousGadget();
				}
			}
		}

		/// <summary>
		/// An open boss info menu takes the press and closes. Otherwise a ready player is
		/// un-readied and a not-ready player leaves, so two presses from ready take the player out
		/// of the room.
		/// </summary>
		private void _OnActionBack()
		{
			if (Menu<BossInfoMenu>.Instance != null && Menu<BossInfoMenu>.Instance.IsActive)
			{
				SimpleMenu<BossInfoMenu>.Hide();
				return;
			}

			if (!Menu<LobbyMenu>.Instance.IsActive || _player == null)
				return;

			if (_player.IsReady)
			{
				GameManagers.Room.SetPlayerReady(_player, false);
			}
			else
			{
				GameManagers.Room.PlayerLeave(_player);
			}
		}

		private void _OnActionEmote()
		{
			SimpleMenu<EmotesMenu>.Show(null);
			Menu<EmotesMenu>.Instance.SelfSetup(Player);
		}

		/// <summary>
		/// With no bound input player or room player, submit asks the menu manager to assign the
		/// boss faction to every Rewired player whose controllers include the mouse; otherwise it
		/// marks the player ready.
		/// </summary>
		private void _OnActionSubmit()
		{
			if (!Menu<LobbyMenu>.Instance.IsActive)
				return;

			if (_inputPlayer == null || _player == null)
			{
				for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
				{
					if (Rewired.ReInput.players.Players[i].controllers.hasMouse)
					{
						((LobbyMenuManager) MenuManager.Instance).AssignNextPlayer(i, PlayerFaction.BOSS);
					}
				}
			}
			else
			{
				GameManagers.Room.SetPlayerReady(_player, true);
			}
		}
		
		public override void UpdateReady()
		{
			if (_player == null)
				return;

			base.UpdateReady();

			// Not ready: the panel is shown and navigable so the boss can still be changed.
			if (!_player.IsReady)
			{
				NavigablePanel.Navigable = true;
				NavigablePanel.Visible = true;
				return;
			}

			// Ready: the panel stays shown but locked, and any open boss info menu is closed.
			NavigablePanel.Visible = true;
			NavigablePanel.Navigable = false;

			if (Menu<BossInfoMenu>.Instance != null && Menu<BossInfoMenu>.Instance.IsActive)
			{
				SimpleMenu<BossInfoMenu>.Hide();
				return;
			}

		}

		protected override void _ProcessSlotActions()
		{
			// The panel is updated before the guards, so it keeps running on an empty slot.
			NavigablePanel.RunUpdate();

			if (_inputPlayer == null || _player == null || Menu<MapSelectionMenu>.Instance.IsActive)
				return;

			// Emotes are only offered in online mode and take priority over the info button.
			if(_inputPlayer != null && _inputPlayer.GetButtonDown(emoteActionName) && GameManagers.ModeManager.IsOnlineMode())
			{
				_OnActionEmote();
				return;
			}

			if (_inputPlayer.GetButtonDown(showBossInfoPanel) && _panelReady)
			{
				((LobbyMenu) ParentMenu).OnBossInfo();
				return;
			}
		}

		public override void UpdateAvatar()
		{
			base.UpdateAvatar();

			// Empty slot: the leave effect plays, then either an open info menu is closed or the
			// character panel is cleared, but not both in the same call.
			if (_player == null)
			{
				PlayFx(LeaveFx);

				if (Menu<BossInfoMenu>.Instance != null && Menu<BossInfoMenu>.Instance.IsActive)
				{
					SimpleMenu<BossInfoMenu>.Hide();
					return;
				}

				((UIBossNavigablePanel) NavigablePanel).characterPanel.SetTitle(null, false);
				((UIBossNavigablePanel) NavigablePanel).characterPanel.SetContent(null, false);
				((UIBossNavigablePanel) NavigablePanel).characterPanel.SetTricon(null, Color.white, null, null);

				return;
			}
			else
			{
				if (Menu<BossInfoMenu>.Instance != null && Menu<BossInfoMenu>.Instance.IsActive)
					Menu<BossInfoMenu>.Instance.RefreshCharacter();
			}

			PlayFx(changeCharFx);

			// If the avatar id does not map to BossParameters, only the change effect has played.
			var parameters = GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, _characterDescription.avatarId) as BossParameters;
			if (parameters == null)
				return;

			((UIBossNavigablePanel) NavigablePanel).characterPanel.SetTitle(parameters.nameTextId, true);
			((UIBossNavigablePanel) NavigablePanel).characterPanel.SetContent(parameters.descriptionTextId, true);
			((UIBossNavigablePanel) NavigablePanel).characterPanel.SetTricon(parameters.lobbyBossIcon, Color.white, null, null);

			// Humans use their description color and bots use aiNameColor.
			NavigablePanel.ColorableColor = _player != null && !_player.IsBot()? _player.Description.color: aiNameColor;

			NavigablePanel.SetAvatarName(parameters.nameTextId, true);
			// A player with no name shows the boss name text id, passing true; a named player's
			// raw name passes false.
			if (string.IsNullOrEmpty(_player.Description.name))
			{
				NavigablePanel.SetPlayerTitle(parameters.nameTextId, true);
			}
			else
			{
				NavigablePanel.SetPlayerTitle(_player.Description.name, false);
			}
		}

		protected override void _SetPlayer(IGameRoomPlayer player)
		{
			// The base call runs first, so the panel receives the _inputPlayer it leaves behind.
			base._SetPlayer(player);
			NavigablePanel.SetPlayer(_inputPlayer);

			if(player != null)
			{
				UpdateReady();

				// Reset, then set again two frames later by WaitOneFrame.
				_panelReady = false;
				StartCoroutine(WaitOneFrame(delegate{
					_panelReady = true;
				}));
				return;
			}
			NavigablePanel.Visible = false;
		}

		public override void DisplayAvatar(IGameRoomPlayer player)
		{
			if(player == null)
			{
				return;
			}

			// Only one load routine may create geometry at a time.
			if (_geoLoadRoutine != null)
				StopCoroutine(_geoLoadRoutine);

			_geoLoadRoutine = StartCoroutine(GeoLoadRoutine(player));
		}

		private System.Collections.IEnumerator GeoLoadRoutine(IGameRoomPlayer player)
		{
			// The character is looked up from the slot's _player. Bots whose boss lobby
			// configuration has an AI color scheme get the element keyed "BossAI_{avatarId}";
			// everyone else has their customization look refreshed. After one frame the model's
			// Animator gets the Greet trigger.
			if (player != null)
			{
				var character = GameManagers.Characters.GetPlayerCharacter(_player);
				if (character == null)
					yield break;

				if (character != null && player != null)
				{
					_displayGeometry = Instantiate(character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationBoss.BossGeometryType.Lobby, character.Customization), geometryRoot);
				}

				if (player.IsBot() && ((AvatarLobbyConfigurationBoss) character.LobbyConfiguration).aiColorScheme)
				{
					var colorScheme = _displayGeometry.GetComponent<GeometryColorScheme>();
					if (colorScheme)
					{
						colorScheme.ApplyColorScheme(((AvatarLobbyConfigurationBoss) character.LobbyConfiguration).aiColorScheme.GetElement($"BossAI_{character.Description.avatarId}"));
					}
				}
				else
				{
					var customizationHelper = _displayGeometry.GetComponent<Progression.GeometryCustomizationHelper>();
					if (customizationHelper != null)
					{
						customizationHelper.RefreshLook(character.Customization);
					}
				}

				yield return null;

				if(_displayGeometry != null)
				{
					var animator = _displayGeometry.GetComponentInChildren<Animator>();
					if (animator != null)
					{
						animator.SetTrigger("Greet");
					}
				}
			}

			yield return null;
		}

		/// <summary>
		/// Yields twice, so the callback runs two frames after the coroutine starts.
		/// </summary>
		private System.Collections.IEnumerator WaitOneFrame(System.Action waitOneFrame)
		{
			yield return null;
			yield return null;

			if (waitOneFrame != null)
				waitOneFrame.Invoke();

		}

		protected override void _OnPlayerMenu()
		{
			// After the base handling, the parent lobby menu is paused.
			base._OnPlayerMenu();
			LobbyMenu lobbyMenu = (LobbyMenu) ParentMenu;
			lobbyMenu.OnPause();
		}

		#endregion

	}

}
