/*
 * Shows one character of the player's current faction at a time in an inventory tab, with its
 * portrait and description, and either its match statistics or the blueprint fragments needed to
 * unlock it. Setup collects the faction's avatar cards and the blueprints that produce them, and
 * records the index of the currently selected avatar type. It must run before SetHighlight,
 * ChangeCharacter or UnlockCharacter, because they read those lists. Each highlight or character
 * change calls _UpdateSelection, which destroys the fragment panels built last time and redraws
 * the view. UnlockCharacter uses the blueprint that _UpdateSelection stored, then redraws.
 */
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class InventoryCharactersPage : UIMenuTabPage
	{
		[Header("Text References")]
		public LocalizedText characterLocalizedName;
		public LocalizedText characterDescription;
		public LocalizedText abilityDescription;
		public Text scrollText;

		public Image portrait;

		public GameObject fragments;
		public GameObject grid;
		public GameObject fragmentItem;
		public TMP_Text fragmentsCost;
		public TMP_Text shardsCost;
		public Button unlock;
		public GameObject characterUnavailable;

		// Inventory items for this page
		public ItemCategoryInfo avatarsCategory;
		public ItemCategoryInfo bossBPCategory;
		public ItemCategoryInfo vikingBPCategory;

		[Space]
		public GameObject completedViking;
		[Header("BossVsVikings")]
		public TMP_Text heroBvvPlayed;
		public TMP_Text heroBvvWinRatio;
		public TMP_Text heroBvvFavRage;
		public TMP_Text heroBvvMostDamage;
		public TMP_Text heroBvvSlayer;
		[Header("VikingsVsVikings")]
		public TMP_Text heroVvvPlayed;
		public TMP_Text heroVvvWinRatio;
		public TMP_Text heroVvvFavRage;
		public TMP_Text heroVvvMostDamage;
		public TMP_Text heroVvvKillDeathRatio;
		[Header("Survival")]
		public TMP_Text heroSurvPlayed;
		public TMP_Text heroSurvLongestTime;
		public TMP_Text heroSurvMostGold;
		public TMP_Text heroSurvCompleted;
		public TMP_Text heroSurvMostKills;

		[Space]
		public GameObject completedBoss;
		[Header("BossVsVikings")]
		public TMP_Text bossBvvPlayed;
		public TMP_Text bossBvvWinRatio;
		public TMP_Text bossBvvMostDamage;
		public TMP_Text bossBvvMaxKillCount;
		public TMP_Text bossBvvFirstStage;

		/// <summary>
		/// Localization key whose text is used as a format string, with the number of owned
		/// blueprint parts as {0}.
		/// </summary>
		public string fragmentsKey = "menu_inventory_fragments";
		/// <summary>
		/// Per-mode counts of each rage use for one avatar; the constants are localization keys for
		/// the rage names.
		/// </summary>
		class RageUseData
		{
			public const string c_none = "playerscore_none";
			public const string c_rope = "lobby_rage_rope_name";
			public const string c_blow = "lobby_rage_blow_name";
			public const string c_shield = "lobby_rage_shield_name";
			public const string c_poison = "lobby_rage_poison_name";
			public const string c_berserk = "lobby_rage_berserk_name";
			public const string c_heal = "lobby_rage_heal_name";
			public int rageRope;
			public int ragePoison;
			public int rageBerserk;
			public int rageShield;
			public int rageBlow;
			public int rageHeal;

			public int GetTotalRageUsage()
			{
				return rageRope + rageBerserk + ragePoison + rageShield + rageBlow + rageHeal;
			}

			/// <summary>
			/// Returns the localized name of the most used rage, or the "none" text when every
			/// count is zero. The checks need a strictly greater count, so ties keep the earlier
			/// rage in the order rope, poison, berserk, blow, shield, heal: rope 3, shield 3, heal
			/// 1 gives rope.
			/// </summary>
			public string GetFavoriteRageName()
			{
				if (GetTotalRageUsage() == 0)
					return LocalizationManager.Instance.TryGetLocalizedText(c_none);

				int count = 0;
				string rageName = string.Empty;
				if (rageRope > count)
				{
					count = rageRope;
					rageName = c_rope;
				}
				if (ragePoison > count)
				{
					count = ragePoison;
					rageName = c_poison;
				}
				if (rageBerserk > count)
				{
					count = rageBerserk;
					rageName = c_berserk;
				}
				if (rageBlow > count)
				{
					count = rageBlow;
					rageName = c_blow;
				}
				if (rageShield > count)
				{
					count = rageShield;
					rageName = c_shield;
				}
				if (rageHeal > count)
				{
					count = rageHeal;
					rageName = c_heal;
				}
				return LocalizationManager.Instance.TryGetLocalizedText(rageName);
			}
		}

		/// <summary>
		/// Index into _availableAvatars. Setup sets it only when an avatar matches the current
		/// avatar type; otherwise it keeps its previous value, which starts at 0.
		/// </summary>
		int                             _currentAvatarIdx;
		List<AvatarCardInfo>          _availableAvatars;
		List<BlueprintInfo>           _avatarBlueprints;
		Blueprint                       _avatarBlueprint;

		/// <summary>
		/// Panels instantiated under grid for blueprint parts; this page owns them and destroys
		/// them on each _UpdateSelection.
		/// </summary>
		List<InventoryItemPanel>        _avatarFragments;

		UISelectableState               _unlockSelectableState;

		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);

			_avatarFragments = new List<InventoryItemPanel>();

			_avatarBlueprint = null;

			// The blueprint category depends on the faction, and only blueprints whose result is
			// an AvatarCardInfo of the current faction are kept.
			ItemCategoryInfo blueprintItemCategory = _GetCurrentBPCategory();

			List<ItemInfo> bpCategoryItems = GameManagers.Inventory.Database.GetCategoryItems(blueprintItemCategory);
			_avatarBlueprints = new List<BlueprintInfo>();
			for (int i = 0; i < bpCategoryItems.Count; ++i)
			{
				BlueprintInfo blueprint = bpCategoryItems[i] as BlueprintInfo;
				if (blueprint != null)
				{
					AvatarCardInfo resultAvatar = blueprint.result as AvatarCardInfo;
					if (resultAvatar != null && resultAvatar.avatar.Faction == ProgressionManager.CurrentFaction)
					{
						_avatarBlueprints.Add(blueprint);
					}
				}
			}


			_availableAvatars = new List<AvatarCardInfo>();
			int count = GameManagers.Inventory.Database.GetCategoryItemsCount(avatarsCategory);
			for (int i = 0; i < count; ++i)
			{
				AvatarCardInfo avatar = GameManagers.Inventory.Database.GetCategoryItem(avatarsCategory, i) as AvatarCardInfo;
				if (avatar != null)
				{
					if (avatar.avatar.Faction == ProgressionManager.CurrentFaction)
					{
						if (avatar.avatar.avatarType == ProgressionManager.CurrentAvatarType)
						{
							// Assigned before Add, so the index equals the position the matching
							// avatar is about to take.
							_currentAvatarIdx = _availableAvatars.Count;
						}
						_availableAvatars.Add(avatar);
					}
				}
			}

			// The unlock button must carry a UISelectableState; it is enabled or disabled in
			// _UpdateSelection.
			_unlockSelectableState = unlock.GetComponent<UISelectableState>();
		}


		public override void SetHighlight(bool hlState)
		{
			base.SetHighlight(hlState);
			if (hlState)
			{
				_UpdateSelection();
			}
		}

		/// <summary>
		/// Rebuilds the whole view for _availableAvatars[_currentAvatarIdx]; an empty list makes
		/// this indexing throw.
		/// </summary>
		void _UpdateSelection()
		{
			AvatarCardInfo currentAvatar = _availableAvatars[_currentAvatarIdx];

			// Previous fragment panels are destroyed first; without this they would pile up in the
			// grid on every redraw.
			for (int i = 0; i < _avatarFragments.Count; ++i)
			{
				Destroy(_avatarFragments[i].gameObject);
			}

			_avatarFragments.Clear();
			// Cleared so that UnlockCharacter does nothing unless this pass finds an owned,
			// acquirable blueprint.
			_avatarBlueprint = null;

			completedBoss.SetActive(false);
			completedViking.SetActive(false);
			fragments.SetActive(false);
			characterUnavailable.SetActive(false);
			// Retrieve the avatar
			IItemContainer userItems = GameManagers.Inventory.GetUserItems();

			Item avatarItem = userItems.GetItem(currentAvatar);
			if (avatarItem == null)
			{
				// The user doesn't own this character
				// Lets see if he has its blueprint and if he can unlock it
				BlueprintInfo blueprint = _avatarBlueprints.Find(info => info.result == currentAvatar);
				// If no blueprint produces this avatar, neither the fragments nor the unavailable
				// notice is shown.
				if (blueprint != null)
				{
					Blueprint blueprintItem = userItems.GetItem<Blueprint>(blueprint);
					// The fragments view needs the blueprint item to be owned and CanBeAcquired to
					// pass; any other case shows the unavailable notice.
					if (blueprintItem != null && blueprint.CanBeAcquired(userItems))
					{
						fragments.SetActive(true);

						_avatarBlueprint = blueprintItem;

						int marksFound = 0;
						// One icon per blueprint part. Parts the user lacks are greyed and only
						// owned parts are counted: 4 parts with 3 owned gives four icons, one
						// greyed, and 3 in the fragments text.
						for (int i = 0; i < blueprint.parts.Length; ++i)
						{
							GameObject go = Instantiate(fragmentItem, grid.transform);
							go.SetActive(true);

							InventoryItemPanel panel = go.GetComponent<InventoryItemPanel>();
							if (panel)
							{
								panel.icon.sprite = blueprint.parts[i].item.icon;

								_avatarFragments.Add(panel);

								if (GameManagers.Inventory.GetUserItems().GetItem(blueprint.parts[i].item) != null)
								{
									++marksFound;
								}
								else
								{
									panel.MarkInactive();
								}
							}
						}

						fragmentsCost.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(fragmentsKey), marksFound);
						shardsCost.text = blueprint.GetCostQuantity(userItems).ToString();

						// Unlock can be pressed only when the blueprint can be used with the
						// user's current items.
						_unlockSelectableState.SetInteractable(blueprint.CanBeUsed(userItems));
					}
					else
					{
						characterUnavailable.SetActive(true);
					}
				}

				// The menu buttons stay disabled while an unowned character is shown.
				Menu<InventoryMenu>.Instance.SetButtonsState(false);
			}
			else
			{
				// Owned character: the statistics panel for the current faction is shown, filled
				// from the item cast to ItemAvatarCard.
				if (ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
				{
					completedBoss.SetActive(true);
					_UpdateBossData(avatarItem as ItemAvatarCard);
				}
				if (ProgressionManager.CurrentFaction == PlayerFaction.HERO)
				{
					completedViking.SetActive(true);
					_UpdateVikingData(avatarItem as ItemAvatarCard);
				}
				fragments.SetActive(false);

				// Only owned characters are recorded as the menu's last valid avatar.
				Menu<InventoryMenu>.Instance.lastValidAvatarId = currentAvatar.avatar.avatarType;

				Menu<InventoryMenu>.Instance.SetButtonsState(true);
			}

			if (ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
			{
				CustomizationPedestalBoss.Instance.Activate(currentAvatar.avatar.avatarType, CustomizationPedestalBoss.Instance.IsUpgraded);
				CustomizationPedestalBoss.Instance.Focus();
			}
			else if (ProgressionManager.CurrentFaction == PlayerFaction.HERO)
			{
				CustomizationPedestalViking.Instance.Activate(currentAvatar.avatar.avatarType);
				CustomizationPedestalViking.Instance.Focus();
			}

			characterLocalizedName.SetLocalizedId(currentAvatar.localizedName);
			// Description, a blank line, then the extended description, followed by trailing blank
			// lines.
			scrollText.text = string.Format("{0}\n\n{1}\n\n\n\n", LocalizationManager.Instance.TryGetLocalizedText(currentAvatar.localizedDescription), LocalizationManager.Instance.TryGetLocalizedText(currentAvatar.localizedExtDescription));
			// When a fallback font is set it replaces the scroll text's font.
			var localizationFont = LocalizationManager.Instance.FallbackFont;
			if (localizationFont != null)
			{
				scrollText.font = localizationFont;
			}
			portrait.sprite = currentAvatar.icon;
		}

		ItemCategoryInfo _GetCurrentBPCategory()
		{
			if (ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
			{
				return bossBPCategory;
			}
			return vikingBPCategory;
		}

		/// <summary>
		/// Moves the selection by direction and wraps it. Adding Count before the modulo keeps a
		/// step of -1 from index 0 non-negative: Count 5, index 0 gives (5 + 0 - 1) % 5 = 4. It
		/// then passes the new character to ProgressionManager and redraws.
		/// </summary>
		public void ChangeCharacter(int direction)
		{
			_currentAvatarIdx = (_availableAvatars.Count + _currentAvatarIdx + direction) % _availableAvatars.Count;
			ProgressionManager.SelectCharacter(_availableAvatars[_currentAvatarIdx].avatar.Faction, _availableAvatars[_currentAvatarIdx].avatar.avatarType, false);
			_UpdateSelection();
		}

		/// <summary>
		/// Acts only when _UpdateSelection stored an owned blueprint. The purchase analytics event,
		/// with the cost and the currency panel amount, is sent only if CanBeUsed passes. Use(null)
		/// is then called on the blueprint and the view is redrawn, before the pedestal reacts for
		/// the faction.
		/// </summary>
		public void UnlockCharacter()
		{
			if (_avatarBlueprint != null)
			{
				BlueprintInfo info = _avatarBlueprint.info as BlueprintInfo;
				if (info.CanBeUsed(GameManagers.Inventory.GetUserItems()))
				{
					AvatarCardInfo avatarInfo = info.result as AvatarCardInfo;
					GameManagers.Analytics.SendItemAvatarPurchaseEvent(avatarInfo.avatar.Faction, avatarInfo.avatar.avatarType,
						info.GetCostQuantity(GameManagers.Inventory.GetUserItems()), Menu<InventoryMenu>.Instance.currencyPanel.Amount);
				}
				_avatarBlueprint.Use(null);
				_UpdateSelection();

				if (ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
					CustomizationPedestalBoss.Instance.Greet();

				if (ProgressionManager.CurrentFaction == PlayerFaction.HERO)
					CustomizationPedestalViking.Instance.Cheer();
			}
		}



		/// <summary>
		/// Reads the boss counters stored on the avatar item by key. The win ratio divides by at
		/// least 1, so zero games shows 00.00%. The "%" format multiplies by 100: 3 wins of 4 games
		/// gives 75.00%.
		/// </summary>
		private void _UpdateBossData(ItemAvatarCard itemAvatar)
		{
			int played = itemAvatar.GetPersistentValue("mBvV");
			int win = itemAvatar.GetPersistentValue("wBvV");
			int dmg = itemAvatar.GetPersistentValue("dmgBvV");
			int kills = itemAvatar.GetPersistentValue("killsBvV");
			int stage = itemAvatar.GetPersistentValue("stageBvV");
			bossBvvPlayed.text = played.ToString();
			bossBvvWinRatio.text = ((float)win / Mathf.Max(1, played)).ToString("00.00%");
			bossBvvMostDamage.text = dmg.ToString();
			bossBvvMaxKillCount.text = kills.ToString();
			bossBvvFirstStage.text = stage.ToString();
		}

		/// <summary>
		/// Fills the three hero mode panels from the counters stored on the avatar item. One
		/// RageUseData is reused, and all six rage fields are reassigned before the second mode
		/// reads them, so no boss-versus-vikings counts carry over.
		/// </summary>
		private void _UpdateVikingData(ItemAvatarCard itemAvatar)
		{
			// BvV
			int played = itemAvatar.GetPersistentValue("mBvV");
			int win = itemAvatar.GetPersistentValue("wBvV");
			int dmg = itemAvatar.GetPersistentValue("dmgBvV");
			int slayer = itemAvatar.GetPersistentValue("slayerBvV");
			RageUseData rageUseData = new RageUseData();
			rageUseData.rageRope = itemAvatar.GetPersistentValue("ropeBvV");
			rageUseData.ragePoison = itemAvatar.GetPersistentValue("poisonBvV");
			rageUseData.rageBerserk = itemAvatar.GetPersistentValue("berserkBvV");
			rageUseData.rageShield = itemAvatar.GetPersistentValue("shieldBvV");
			rageUseData.rageBlow = itemAvatar.GetPersistentValue("blowBvV");
			rageUseData.rageHeal = itemAvatar.GetPersistentValue("healBvV");
			heroBvvPlayed.text = played.ToString();
			heroBvvWinRatio.text = ((float)win / Mathf.Max(1, played)).ToString("00.00%");
			heroBvvFavRage.text = rageUseData.GetFavoriteRageName();
			heroBvvMostDamage.text = dmg.ToString();
			heroBvvSlayer.text = slayer.ToString();

			// VvV
			played = itemAvatar.GetPersistentValue("mVvV");
			win = itemAvatar.GetPersistentValue("wVvV");
			dmg = itemAvatar.GetPersistentValue("dmgVvV");
			int deaths = itemAvatar.GetPersistentValue("deathsVvV");
			int kills = itemAvatar.GetPersistentValue("killsVvV");
			rageUseData.rageRope = itemAvatar.GetPersistentValue("ropeVvV");
			rageUseData.ragePoison = itemAvatar.GetPersistentValue("poisonVvV");
			rageUseData.rageBerserk = itemAvatar.GetPersistentValue("berserksVvV");
			rageUseData.rageShield = itemAvatar.GetPersistentValue("shieldVvV");
			rageUseData.rageBlow = itemAvatar.GetPersistentValue("blowVvV");
			rageUseData.rageHeal = itemAvatar.GetPersistentValue("healVvV");
			heroVvvPlayed.text = played.ToString();
			heroVvvWinRatio.text = ((float)win / Mathf.Max(1, played)).ToString("00.00%");
			heroVvvFavRage.text = rageUseData.GetFavoriteRageName();
			heroVvvMostDamage.text = dmg.ToString();
			// Kills over deaths, with deaths floored at 1: 7 kills and 0 deaths shows 7.0.
			heroVvvKillDeathRatio.text = ((float)kills / Mathf.Max(1, deaths)).ToString("0.0");

			// Survival
			played = itemAvatar.GetPersistentValue("mSurv");
			win = itemAvatar.GetPersistentValue("wSurv");
			int secs = itemAvatar.GetPersistentValue("timeSurv");
			int gold = itemAvatar.GetPersistentValue("goldSurv");
			kills = itemAvatar.GetPersistentValue("killsSurv");
			heroSurvPlayed.text = played.ToString();
			// Seconds shown as minutes:seconds with two-digit seconds: 125 gives "2:05".
			heroSurvLongestTime.text = string.Format("{0}:{1}",
				(secs / 60), (secs % 60).ToString("00"));
			heroSurvMostGold.text = gold.ToString();
			heroSurvCompleted.text = win.ToString();
			heroSurvMostKills.text = kills.ToString();
		}
	}
}
