/*
 * Fills the boss player's slot in the awards scene. _SetPlayer marks the linked lobby slot busy,
 * writes names and colors to the display panel, and spawns a boss pose chosen by the match result
 * and by whether the boss was upgraded. ReceiveAward later requests the player's award text
 * asynchronously. Its callback fills the panel, runs the banner and pop animations and lists the
 * player's score rows. End frees the lobby slot and destroys the spawned pose and the panel, so
 * _SetPlayer must run with a player before ReceiveAward has anything to show.
 */
namespace TalviNix
{
	using UnityEngine;

	using TalviNix.StatsAndAwards;

	using TalviNix.Progression;
	using TalviNix.Utils;

	/// <summary>
	/// Logic for team active avatar slots in awards scene.
	/// </summary>
	public class AwardBossPlayerSlot : AwardPlayerSlotBase
	{
		/// <summary>
		/// The spawned boss pose is parented here and takes this transform's position and rotation.
		/// </summary>
		[Header("References")]
		public Transform        geometryRoot;
		public LobbyPlayerSlot  playerSlot;

		/// <summary>
		/// Created by _SetPlayer and destroyed by End.
		/// </summary>
		private GameObject      _bossGeometry;

		private void Awake()
		{
			this.Faction = PlayerFaction.BOSS;
		}

		protected override void _SetPlayer(IGameRoomPlayer player)
		{
            // The lobby slot stays busy from here until End clears the flag.
            if (playerSlot)
            {
                playerSlot.IsBusy = true;
            }

            base._SetPlayer(player);

			// With no player the panel is destroyed and no pose is spawned.
			if (player == null)
			{
				if(DisplayPanel != null)
				{
					Destroy(DisplayPanel.gameObject);
				}

				return;
			}

			//Get Player and avatar reference
			IPlayerCharacter character = GameManagers.Characters.GetPlayerCharacter(player);
			// Without a character the panel keeps no names or colors and no pose is spawned.
			if (character == null)
				return;

			//Player and AI colors
			DisplayPanel.ColorableColor = player != null && !player.IsBot() ? this._player.Description.color : this.playerSlot.aiNameColor;

			//Set player avatar panel
			var charParams = character.Parameters as BossParameters;
			DisplayPanel.SetAvatarName(charParams.nameTextId);

            //player name
            if (string.IsNullOrEmpty(player.Description.name))
            {
                DisplayPanel.SetPlayerTitle(charParams.nameTextId);
            }
            else
            {
                DisplayPanel.SetPlayerTitle(player.Description.name, false);
            }

            var lobbyConfig = character.LobbyConfiguration as AvatarLobbyConfigurationBoss;
            var matchBossReference = GameManagers.Match.Mode as IMatchVersusBoss;
            // Modes that are not IMatchVersusBoss count as not upgraded.
            var upgradedBoss = matchBossReference != null ? matchBossReference.UpgradedBoss : false;

            // Only BOSS_WIN gets the winning pose. Any other result gets the destroyed pose.
            if (GameManagers.Match.Mode.Result == MatchMode.MatchResult.BOSS_WIN)
			{
                // Lobby/Lobby_Upgraded is the winning pose, normal or upgraded; the Destroyed ones are the losing
                // pose.
                var geo = upgradedBoss ? lobbyConfig.GetGeometry((int)AvatarLobbyConfigurationBoss.BossGeometryType.Lobby_Upgraded) : lobbyConfig.GetGeometry((int)AvatarLobbyConfigurationBoss.BossGeometryType.Lobby);

                //Title and geo
                _bossGeometry = Object.Instantiate(geo, this.geometryRoot.transform.position, this.geometryRoot.transform.rotation, geometryRoot);
				if (player.IsBot())
				{
					// Bots get a preset color scheme looked up by avatar id, so avatarId 2 reads
					// the element "BossAI_2". Humans get their own customization instead.
					var colorScheme = _bossGeometry.GetComponent<GeometryColorScheme>();
					if (colorScheme)
					{
						colorScheme.ApplyColorScheme(lobbyConfig.aiColorScheme.GetElement(string.Format("BossAI_{0}", character.Description.avatarId)));
					}
				}
				else
				{
                    var cHelper = _bossGeometry.GetComponent<GeometryCustomizationHelper>();
                    if (cHelper != null)
                    {
                        cHelper.RefreshLook(character.Customization);
                    }
                }
				
				// Only the winning pose is sent the Greet trigger.
				if (_bossGeometry.GetComponentInChildren<Animator>() is Animator a && a != null)
				{
					a.SetTrigger("Greet");
				}
			}
			else
			{
                // Same steps as the winning branch, but with the destroyed models and no Greet
                // trigger.
                var geo = upgradedBoss ? lobbyConfig.GetGeometry((int)AvatarLobbyConfigurationBoss.BossGeometryType.Lobby_Destroyed_Upgraded) : lobbyConfig.GetGeometry((int)AvatarLobbyConfigurationBoss.BossGeometryType.Lobby_Destroyed);

                //Title and geo
                _bossGeometry = Object.Instantiate(geo, this.geometryRoot.transform.position, this.geometryRoot.transform.rotation, geometryRoot);
				if (player.IsBot())
				{
					var colorScheme = _bossGeometry.GetComponent<GeometryColorScheme>();
					if (colorScheme)
					{
						colorScheme.ApplyColorScheme(lobbyConfig.aiColorScheme.GetElement(string.Format("BossAI_{0}", character.Description.avatarId)));
					}
				}
				else
				{
                    var cHelper = _bossGeometry.GetComponent<GeometryCustomizationHelper>();
                    if (cHelper != null)
                    {
                        cHelper.RefreshLook(character.Customization);
                    }
                }
			}
        }

        /// <summary>
        /// The award data arrives through a callback, so everything below may run later, once the
        /// display panel is filled.
        /// </summary>
        public override void ReceiveAward()
		{
			if (this.Player == null)
				return;

			//Awards
			if (GameManagers.Awards != null)
			{
				GameManagers.Awards.GetAwardDataReadable(_player, (AwardDataReadable data) =>
				{
					DisplayPanel.SetSelectionTitle(data.title);
					DisplayPanel.SetSelectionDescription(data.description);

					//Low jerk
					DisplayPanel.HoistTheBanner(() =>
					{
					}, BannerHoisting.LOWEST, false);

					// The icon and score rows are added only after the big pop animation, inside
					// its callback.
					DisplayPanel.PopBigTricon(() =>
					{
						DisplayPanel.SetPopTricon(data.icon, null, null, Color.white);
                        if(GameManagers.Score != null)
                        {
                            // The row count is asked for again on each pass, and each index from 0
                            // to count minus 1 adds one row.
                            for (int i = 0; i < GameManagers.Score.GetPlayerScoreDataCount(_player); i++)
                            {
                                DisplayPanel.AddScoreContent(GameManagers.Score.GetPlayerScoreData(_player, i));
                            }
                        }
                    }, PopDirection.FORWARD);
				});
			}
		}


		/// <summary>
		/// Releases everything _SetPlayer took: the lobby slot flag, the spawned pose and the
		/// panel.
		/// </summary>
		public override void End()
		{
			base.End();

            if (playerSlot)
            {
                playerSlot.IsBusy = false;
            }

			if (this._bossGeometry)
			{
				Destroy(this._bossGeometry);
			}

			if (DisplayPanel)
			{
				Destroy(DisplayPanel.gameObject);
			}
		}
	}
}
