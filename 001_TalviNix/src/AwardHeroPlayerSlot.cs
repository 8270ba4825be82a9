/*
 * Fills a hero player's slot in the awards scene. _SetPlayer marks the linked lobby slot busy,
 * colors the slot and its panel, sets names and spawns the hero's customised model. ReceiveAward
 * fetches the award text asynchronously. If a title exists, it fills the panel, then plays the
 * greeting animation and effect, crowns the top scorer and lists score rows. End stops the effect,
 * hides the crown, frees the lobby slot and destroys the panel and the model.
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
	public class AwardHeroPlayerSlot : AwardPlayerSlotBase
	{
		[Header("References")]
		public Transform geometryRoot;
		/// <summary>
		/// Tinted with the same color as the display panel.
		/// </summary>
		public ColorableCluster colorableCluster;
		public ParticleSystem awardFx;
		/// <summary>
		/// Hidden in Awake and End, and shown only for the top scorer after an award.
		/// </summary>
		public GameObject chieftainCrown;
		public LobbyPlayerSlot playerSlot;

		private GameObject _heroGeo;

        private void Awake()
		{
			this.Faction = PlayerFaction.HERO;

            // The crown starts hidden so that only ReceiveAward can reveal it.
            this.chieftainCrown.gameObject.SetActive(false);
        }

		protected override void _SetPlayer(IGameRoomPlayer player)
		{
            if (playerSlot)
            {
                this.playerSlot.IsBusy = true;
            }

            base._SetPlayer(player);

			// With no player the panel is destroyed and no model is spawned.
			if (player == null)
			{
				Destroy(this.DisplayPanel.gameObject);
				return;
			}

			IPlayerCharacter character = GameManagers.Characters.GetPlayerCharacter(player);
			if (character == null)
				return;

			// Humans use their description color and bots use the lobby slot's aiNameColor.
			Color color = player != null && !player.IsBot() ? player.Description.color : this.playerSlot.aiNameColor;

			// In modes showing team banners, bots on even team ids take the alternate color.
			// TeamId 0 or 2 switches, while TeamId 1 keeps aiNameColor. This case requires the
			// linked slot to be a LobbyHeroPlayerSlot.
			if (player != null && player.IsBot() && GameManagers.Match.Mode as IMatchWithTeamScore is IMatchWithTeamScore matchWithTeams && matchWithTeams.ShowTeamBanners && player.TeamId % 2 == 0)
			{
				color = ((LobbyHeroPlayerSlot)this.playerSlot).aiNameColorAlt;
			}

			this.colorableCluster.ColorableColor = color;			
			DisplayPanel.ColorableColor = color;

			//Set player avatar panel
			var charParams = character.Parameters as HeroParameters;								   

			// An unnamed player is titled with the hero's name.
			if (string.IsNullOrEmpty(player.Description.name))
			{
				this.DisplayPanel.SetPlayerTitle(charParams.heroName);
			}
			else
			{
				this.DisplayPanel.SetPlayerTitle(player.Description.name, false);
			}

			DisplayPanel.SetAvatarName(charParams.heroName);

			// The Simple geometry together with the customisation picks the awards-scene model.
			_heroGeo = GameObject.Instantiate(character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, character.Customization), this.geometryRoot.position, this.geometryRoot.rotation, geometryRoot);
			// Scale is forced to one so the model does not depend on the prefab's stored scale.
			_heroGeo.transform.localScale = Vector3.one;
			// Bots get a preset scheme keyed by avatar id, for example "HeroAI_3" for avatarId 3.
			// Humans get their own customization.
			if (player.IsBot())
			{
				var cSchemeHelper = _heroGeo.GetComponent<GeometryColorScheme>();
				if (cSchemeHelper)
				{
					cSchemeHelper.ApplyColorScheme(((AvatarLobbyConfigurationHero)character.LobbyConfiguration).aiColorScheme.GetElement(string.Format("HeroAI_{0}", character.Description.avatarId)));
				}
			}
			else
			{
				var cHelper = _heroGeo.GetComponent<GeometryCustomizationHelper>();
				if (cHelper != null)
				{
					cHelper.RefreshLook(character.Customization);
				}
			}
		}

		public override void ReceiveAward()
		{
			if (this.Player == null)
				return;
			
			//Awards
			if (GameManagers.Awards != null)
			{
				GameManagers.Awards.GetAwardDataReadable(_player, (AwardDataReadable data) =>
				{
					// An award with an empty title shows nothing: no text, animation, effect,
					// crown or score rows.
					if(string.IsNullOrEmpty(data.title))
					{
						return;
					}

					DisplayPanel.SetSelectionTitle(data.title);
					DisplayPanel.SetSelectionDescription(data.description);

					//Low jerk
					DisplayPanel.HoistTheBanner(() =>
					{						   
					}, BannerHoisting.LOWEST, false);

					// Greeting, effect, crown and score rows all wait until the pop animation
					// completes.
					DisplayPanel.PopBigTricon(() =>
					{
						DisplayPanel.SetPopTricon(data.icon, null, null, Color.white);
						//Party Animation
						Animator anim = _heroGeo.GetComponentInChildren<Animator>();
						if (anim != null)
						{
							anim.SetTrigger("Greet");
						}

						//Hero greeting event
						this.awardFx.gameObject.SetActive(true);
						// Passing true also plays the effect's child particle systems.
						this.awardFx.Play(true);

                        if (GameManagers.Score != null)
                        {
                            //Score
                            if (GameManagers.Score.GetTopScorePlayer() == _player)
                            {
                                this.chieftainCrown.SetActive(true);
                            }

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
		/// Reverses _SetPlayer and ReceiveAward so the slot can be reused.
		/// </summary>
		public override void End()
		{
			base.End();

			this.awardFx.Stop();

			if (this.DisplayPanel)
			{
				Destroy(this.DisplayPanel.gameObject);
			}

			this.chieftainCrown.gameObject.SetActive(false);

            if (playerSlot)
            {
                this.playerSlot.IsBusy = false;
            }

            if (this._heroGeo)
            {
                Destroy(this._heroGeo);
            }
        }
	}
}
