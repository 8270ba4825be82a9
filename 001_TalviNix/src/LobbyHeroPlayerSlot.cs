/*
 * Drives a hero-faction slot in the lobby through PlayerJoinState, whose setter sets panel
 * visibility, navigation and particle effects. _SetPlayer applies colors, subscribes to group
 * joins, and calls UpdateReady, which maps the player's ready flag onto the join state.
 * UpdateAvatar either swaps the model at once with a change effect, or on first arrival plays the
 * join effect and shows the model after joinFxSpawnDelay. The Set*Name and Set*Data methods fill
 * the panel texts from character parameters and clear them when given null.
 */
using System.Collections.Generic;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class LobbyHeroPlayerSlot : LobbyPlayerSlot
	{
		#region Parameters
		[Header("Colors")]
		public ColorableCluster colorableCluster;
		/// <summary>
		/// Used by SetColor instead of aiNameColor for bots on even team ids when the match mode
		/// shows team banners.
		/// </summary>
		public Color aiNameColorAlt;

		[Header("Fx")]
		public ParticleSystem readyFx;
		public ParticleSystem joinFx;
		public ParticleSystem leaveFx;
		public ParticleSystem changeCharFx;
		public ParticleSystem playerPresentFx;

		[Header("Fine tuning")]
		public float joinFxSpawnDelay = 0.5f;
		#endregion

		#region UnityCallbacks


		#endregion

		#region Fields
		/// <summary>
		/// Stopped by UpdateAvatar before it starts a new display.
		/// </summary>
		private Coroutine _delayedGeoLoad;

		private Coroutine _spawnFxRoutine;

		/// <summary>
		/// none is the initial value, and OnActivate clears the panels only while the state is
		/// none; emptySlot is set when a player leaves.
		/// </summary>
		public enum PlayerJoinStates
		{
			none = 0,
			emptySlot,
			slotFilled,
			playerReady,
			awards
		}

		private PlayerJoinStates _playerJoinState;
		
		#endregion

		#region Properties
		public override UIPlayerNavigablePanel NavigablePanel
		{
			get { return base.NavigablePanel; }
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

		public override PlayerFaction PlayerFaction => PlayerFaction.HERO;

		public PlayerJoinStates PlayerJoinState
		{
			get { return _playerJoinState; }
			// The visuals are applied before the value is stored. none has no case, so assigning
			// it only stores the value. playerReady locks the panel, slotFilled makes it
			// navigable, and emptySlot and awards hide it and stop both looping effects.
			set
			{
				switch (value)
				{
					case PlayerJoinStates.playerReady:
						NavigablePanel.Visible = true;
						NavigablePanel.Navigable = false;

						PlayFx(readyFx);
						playerPresentFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
						break;
					case PlayerJoinStates.slotFilled:
						NavigablePanel.Visible = true;
						NavigablePanel.Navigable = true;

						readyFx.Stop();
						PlayFx(playerPresentFx);
						break;
					case PlayerJoinStates.emptySlot:
					case PlayerJoinStates.awards:
						NavigablePanel.Visible = false;
						NavigablePanel.Navigable = false;

						readyFx.Stop(true);
						playerPresentFx.Stop(true);
						break;
				}
				_playerJoinState = value;
			}
		}

		#endregion

		#region Constructor

		#endregion

		#region Methods
		protected override void Awake()
		{
			base.Awake();

			// Every effect object starts inactive.
			readyFx.gameObject.SetActive(false);
			joinFx.gameObject.SetActive(false);
			leaveFx.gameObject.SetActive(false);
			changeCharFx.gameObject.SetActive(false);
			playerPresentFx.gameObject.SetActive(false);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			if (PlayerJoinState == PlayerJoinStates.none)
			{
				SetGadgedData(null);
				SetAbilityData(null);
				SetPlayerName(null);
				SetCharcterName(null);
				readyFx.Stop(true);
				playerPresentFx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}

			// The panel joins the color cluster on each activation.
			colorableCluster.AddColorable(NavigablePanel);
		}

		public override void DisplayAvatar(IGameRoomPlayer player)
		{
			if (player == null)
				return;

			if (GameManagers.Characters == null)
				return;

			var character = GameManagers.Characters.GetPlayerCharacter(player);
			if (character == null)
				return;

			// Any previous model is destroyed before the new one is created.
			if (_displayGeometry != null)
			{
				Destroy(_displayGeometry);
			}

			// Bots with an AI color scheme get the Simple geometry tinted by the element keyed
			// "HeroAI_{avatarId}"; everyone else gets the Lobby geometry with their customization
			// look.
			if (player.IsBot() && ((AvatarLobbyConfigurationHero) character.LobbyConfiguration).aiColorScheme != null)
			{
				_displayGeometry = Instantiate(character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, character.Customization), geometryRoot.position, geometryRoot.rotation, geometryRoot);
				_displayGeometry.transform.localScale = Vector3.one;

				var colorScheme = _displayGeometry.GetComponent<GeometryColorScheme>();
				if (colorScheme)
				{
					colorScheme.ApplyColorScheme(((AvatarLobbyConfigurationHero) character.LobbyConfiguration).aiColorScheme.GetElement($"HeroAI_{character.Description.avatarId}"));
				}
			}
			else
			{
				_displayGeometry = Instantiate(character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Lobby, character.Customization), geometryRoot.position, geometryRoot.rotation, geometryRoot);
				_displayGeometry.transform.localScale = Vector3.one;

				var customizationHelper = _displayGeometry.GetComponent<Progression.GeometryCustomizationHelper>();
				if (customizationHelper != null)
				{
					customizationHelper.RefreshLook(character.Customization);
				}
			}

			// The model's color follows player.Description.color, bots included.
			if (_displayGeometry != null)
			{
				var colorableAvatar = _displayGeometry.GetComponent<IColorable>();
				if (colorableAvatar != null)
				{
					colorableAvatar.ColorableColor = player.Description.color;
				}
			}

			// Only human players get the addon model under geometryRoot_Addon; the old addon is
			// destroyed first even when no addon prefab exists.
			if (player.IsBot() == false)
			{
				var addonPrefab = character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Lobby_Addon, character.Customization);
				if (_displayGeometry_Addon != null)
				{
					Destroy(_displayGeometry_Addon);
				}

				if (addonPrefab)
				{
					_displayGeometry_Addon = Instantiate(addonPrefab, geometryRoot_Addon.position, geometryRoot_Addon.rotation, geometryRoot_Addon);
					var colorableAddon = _displayGeometry_Addon.GetComponent<IColorable>();
					if (colorableAddon != null)
					{
						colorableAddon.ColorableColor = player.Description.color;
					}
					_displayGeometry_Addon.transform.localScale = Vector3.one;
				}
			}
		}

		public void SetColor(IGameRoomPlayer player)
		{
			// Example: a human uses their description color. A bot on team 2 in a mode with team
			// banners gets aiNameColorAlt. A bot on team 1 gets aiNameColor.
			var color = player != null && !player.IsBot()? player.Description.color: aiNameColor;
			if(player != null && player.IsBot())
			{
				var iMatchWithTeamScore = GameManagers.Match.Mode as IMatchWithTeamScore;
				if (iMatchWithTeamScore != null && iMatchWithTeamScore.ShowTeamBanners && player.TeamId % 2 == 0)
				{
					color = aiNameColorAlt;
				}
			}

			if (colorableCluster)
			{
				colorableCluster.ColorableColor = color;
			}

			if (NavigablePanel)
			{
				NavigablePanel.ColorableColor = color;
			}
		}

		/// <summary>
		/// Null clears the avatar name; a player without a character leaves the current name in
		/// place.
		/// </summary>
		public void SetCharcterName(IGameRoomPlayer player)
		{
			if (player == null)
			{
				NavigablePanel.SetAvatarName(null, false);
				return;
			}

			var character = GameManagers.Characters.GetPlayerCharacter(player);
			if (character == null)
				return;
			var heroParams = character.Parameters as HeroParameters;
			NavigablePanel.SetAvatarName(heroParams.heroName, true);
		}

		public void SetPlayerName(IGameRoomPlayer player)
		{
			if (player == null)
			{
				NavigablePanel.SetPlayerTitle(null, false);
				return;
			}

			// An empty player name falls back to the hero's name, passed with true; a real name is
			// passed with false.
			if (string.IsNullOrEmpty(player.Description.name))
			{
				var character = GameManagers.Characters.GetPlayerCharacter(player);
				if (character == null)
					return;
				var heroParams = character.Parameters as HeroParameters;
				NavigablePanel.SetPlayerTitle(heroParams.heroName, true);
				return;
			}
			NavigablePanel.SetPlayerTitle(player.Description.name, false);
		}

		/// <summary>
		/// The character panel shows the hero ability, stored as the hero gadget at 10 + avatarId;
		/// avatar 3 reads gadget 13. If the ability or the hero parameters are missing, the old
		/// text stays.
		/// </summary>
		public void SetAbilityData(IGameRoomPlayer player)
		{
			if (player == null)
			{
				((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetTitle(null, false);
				((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetContent(null, false);
				((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetTricon(null, Color.white, null, null);
				return;
			}

			var description = GameManagers.Characters.GetPlayerCharacter(player).Description;
			if (description == null)
				return;
			var heroParams = MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, description.avatarId) as HeroParameters;

			var heroAbility = MatchMode.Parameters.GetHeroGadget(10 + description.avatarId);
			if (heroAbility == null || heroParams == null)
				return;

			((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetTitle(heroParams.heroName, true);
			((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetContent(heroAbility.description, true);
			((UIHeroNavigablePanel)NavigablePanel).characterPanel.SetTricon(heroAbility.icon, Color.white, null, null);
			
		}

		/// <summary>
		/// Fills the rage ability panel from the gadget chosen by the character's gadgetId; null
		/// clears it.
		/// </summary>
		public void SetGadgedData(IGameRoomPlayer player)
		{
			if (player == null)
			{
				((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetTitle(null, false);
				((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetContent(null, false);
				((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetTricon(null, Color.white, null, null);
				return;
			}

			var description = GameManagers.Characters.GetPlayerCharacter(player).Description;
			if (description == null)
				return;

			var gadget = MatchMode.Parameters.GetHeroGadget(description.gadgetId);
			if (gadget == null)
				return;

			((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetTitle(gadget.title, true);
			((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetContent(gadget.description, true);
			((UIHeroNavigablePanel)NavigablePanel).rageAbilityPanel.SetTricon(gadget.icon, Color.white, null, null);
		}

		protected override void _SetPlayer(IGameRoomPlayer player)
		{
			// The color is set before the base assignment so the panel never shows the previous
			// player's color.
			SetColor(player);
			base._SetPlayer(player);
			NavigablePanel.SetPlayer(_inputPlayer);

			// Group-join greetings are subscribed while a player occupies the slot and removed
			// when it empties, which also plays the leave effect and hides the panel.
			if (_player != null)
			{
				GameManagers.Room.OnGroupJoin += OnGroupJoined;
				UpdateReady();
			}
			else
			{
				GameManagers.Room.OnGroupJoin -= OnGroupJoined;
				PlayFx(leaveFx);
				PlayerJoinState = PlayerJoinStates.emptySlot;
			}
		}

		private void OnGroupJoined(string moniker, int size, int groupId)
		{
			// Only bots greet when a group joins the room.
			if (_displayGeometry != null && Player != null && Player.IsBot())
			{
				var animator = _displayGeometry.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					animator.SetTrigger("Greet");
				}
			}
		}

		public override void UpdateReady()
		{
			if (_player == null)
				return;

			// Not ready maps to slotFilled with the panel's ready mark cleared; ready maps to
			// playerReady followed by the base ready handling.
			if (_player.IsReady == false)
			{
				PlayerJoinState = PlayerJoinStates.slotFilled;
				NavigablePanel.SetReadyState(false);
			}
			else
			{
				PlayerJoinState = PlayerJoinStates.playerReady;
				base.UpdateReady();
			}
		}

		public override void UpdateGadget()
		{
			SetGadgedData(_player);
			base.UpdateGadget();
		}

		/// <summary>
		/// An existing model is replaced at once with the change effect. A first model goes through
		/// the join effect and the delay instead.
		/// </summary>
		public override void UpdateAvatar()
		{
			if (_player != null)
			{
				if (_displayGeometry != null)
				{
					if(_delayedGeoLoad != null)
						StopCoroutine(_delayedGeoLoad);
					if(_spawnFxRoutine != null)
						StopCoroutine(_spawnFxRoutine);

					PlayFx(changeCharFx);
					DisplayAvatar(_player);
				}
				else
				{
					if(_delayedGeoLoad != null)
						StopCoroutine(_delayedGeoLoad);
					if(_spawnFxRoutine != null)
						StopCoroutine(_spawnFxRoutine);

					StartCoroutine(JoinFxActivateRoutine());
				}
			}
			else
			{
				// An empty slot destroys both the model and the addon and nulls their references.
				if (_displayGeometry != null)
				{
					Destroy(_displayGeometry);
					_displayGeometry = null;
				}
				if (_displayGeometry_Addon != null)
				{
					Destroy(_displayGeometry_Addon);
					_displayGeometry_Addon = null;
				}
			}

			// The texts are refreshed in every case; a null player clears them.
			SetPlayerName(_player);
			SetCharcterName(_player);
			SetAbilityData(_player);
			SetGadgedData(_player);

		}


		/// <summary>
		/// Same mapping as the boss slot: panel 0 cycles avatars and panel 1 cycles gadgets, both
		/// by the sign of direction. It is ignored while the parent menu is inactive.
		/// </summary>
		protected virtual void _OnValueChange(int panelId, int direction)
		{
			if (!ParentMenu.isActiveAndEnabled)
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

		private void _OnActionEmote()
		{
			SimpleMenu<EmotesMenu>.Show(null);
			Menu<EmotesMenu>.Instance.SelfSetup(Player);
		}

		protected virtual void _OnActionBack()
		{
			if (!ParentMenu.isActiveAndEnabled)
				return;

			// Back leaves the room from slotFilled and un-readies from playerReady; other states
			// ignore it.
			switch (PlayerJoinState)
			{
				case PlayerJoinStates.none:
				case PlayerJoinStates.emptySlot:
				case PlayerJoinStates.awards:
					break;
				case PlayerJoinStates.slotFilled:
					GameManagers.Room.PlayerLeave(_player);
					break;
				case PlayerJoinStates.playerReady:
					GameManagers.Room.SetPlayerReady(_player, false);
					break;
			}
		}

		protected virtual void _OnActionSubmit()
		{
			if (!ParentMenu.isActiveAndEnabled)
				return;

			// Submit only acts from slotFilled, marking the player ready.
			switch (PlayerJoinState)
			{
				case PlayerJoinStates.slotFilled:
					GameManagers.Room.SetPlayerReady(_player, true);
					break;
			}
		}

		protected override void _ProcessSlotActions()
		{
			// The panel updates every call; emotes need a bound player and online mode.
			NavigablePanel.RunUpdate();

			if (_inputPlayer == null || _player == null)
				return;

			if(_inputPlayer != null && _inputPlayer.GetButtonDown(emoteActionName) && GameManagers.ModeManager.IsOnlineMode())
			{
				_OnActionEmote();
				return;
			}
		}

		/// <summary>
		/// Lets other code supply the displayed model; null is ignored.
		/// </summary>
		public void OverrideDisplayGeometry(GameObject displayGeo)
		{
			if(displayGeo != null)
			{
				_displayGeometry = displayGeo;
			}
		}

		System.Collections.IEnumerator JoinFxActivateRoutine()
		{
			// The join effect starts at once, and the model is loaded for whatever _player is
			// current once the delay ends.
			PlayFx(joinFx);
			yield return new WaitForSeconds(joinFxSpawnDelay);
			DisplayAvatar(_player);
		}
		#endregion

	}

}
