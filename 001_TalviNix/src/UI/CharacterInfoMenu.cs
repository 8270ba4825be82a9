/*
 * Shows the selected hero or boss character: six god favor meters, overall customization unlock
 * progress, name, portrait, descriptions and travel buttons, with the matching pedestal in focus.
 * OnActivate copies the current faction and avatar from ProgressionManager into _selectedFaction
 * and a per-faction list index, tints the bars, then calls UpdateSelection, which redraws
 * everything. SwitchFaction and ChangeCharacter first report the new pick through
 * ProgressionManager.SelectCharacter and then redraw. The meters and progress read
 * ProgressionManager's current faction and avatar; the pedestal, name and buttons read
 * _selectedFaction and the indices. Going back hides the panel, releases the pedestal and opens
 * the wheel menu after a one-second wait.
 */
using System;
using System.Collections;
using TalviNix.Game;
using TalviNix.Progression;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalviNix.UI
{
	public class CharacterInfoMenu : SimpleMenu<CharacterInfoMenu>
	{
		/// <summary>
		/// Widgets of one god's favor row. Setting ColorableColor tints the TextMeshPro name, bar,
		/// meter and level text together. The getter returns only the TextMeshPro name's color, and
		/// the godName Text is left untouched.
		/// </summary>
		[Serializable]
		public struct FavorBarCombo : IColorable
		{
			public Text godName;
			public TextMeshProUGUI godNameTPro;
			public Image godBar;
			public Image meter;
			public Text level;
			public Color ColorableColor
			{
				get { return godNameTPro.color; }
				set
				{
					godNameTPro.color = value;
					godBar.color = value;
					meter.color = value;
					level.color = value;
				}
			}
		}

		public GameObject parentPanel;

		[Header("Text References")] 
		public Text characterName;
		public LocalizedText characterDescription;
		public LocalizedText abilityDescription;
        public Text scrollText;
        public Image portrait;

        [Header("Extra Parameters")] 
        public string maxLevelLocaleString = "menu_favor_max";

		[Header("God bars")] 
		public FavorBarCombo helBar;
		public FavorBarCombo lokiBar;
		public FavorBarCombo thorBar;
		public FavorBarCombo freyjaBar;
		public FavorBarCombo idunBar;
		public FavorBarCombo odinBar;

		[Header("General Info")]
		public Image totalProgressBar;
		public Image totalProgressBarUnlocked;
		public Text totalProgressText;

		[Header("Buttons")] 
		public Button customizeButton;
		public Button valhallaButton;
		public Button jotunheimButton;
		public GameObject jotunheimButton_Disabled;

		/// <summary>
		/// Progress label format, unlocked count first, then total, e.g. "3/10".
		/// </summary>
		private const string c_progFormat = "{0}/{1}";

		/// <summary>
		/// Index into ProgressionManager.VikingCustomizations, with _cusBossAvIdx indexing
		/// BossCustomizations. Each keeps its value while the other faction is shown, so switching
		/// back returns to the last viewed character.
		/// </summary>
		private int _cusVikAvIdx = 0;
		private int _cusBossAvIdx = 0;
		private PlayerFaction _selectedFaction = PlayerFaction.HERO;

		/// <summary>
		/// True when the current avatar has at least one item that could be newly unlocked; decides
		/// which of the two Jotunheim buttons the boss view shows.
		/// </summary>
		private bool _unlockableBossItems;

        /// <summary>
        /// Each god row is filled independently from the current faction's progress data, so the
        /// order of these calls does not matter.
        /// </summary>
        private void SetupMeters()
		{
			SetFavorMeter(freyjaBar.meter, freyjaBar.level, ItemProvider.Freyja);
			SetFavorMeter(helBar.meter, helBar.level, ItemProvider.Hel);
			SetFavorMeter(thorBar.meter, thorBar.level, ItemProvider.Thor);
			SetFavorMeter(idunBar.meter, idunBar.level, ItemProvider.Idun);
			SetFavorMeter(odinBar.meter, odinBar.level, ItemProvider.Odin);
			SetFavorMeter(lokiBar.meter, lokiBar.level, ItemProvider.Loki);
		}

		private void SetFavorMeter(Image fill, Text level, ItemProvider provider)
		{
			// Both branches place the stored favor between the thresholds of the current level and
			// the next. Example: thresholds 100 and 300 with favor 200 give InverseLerp 0.5, a
			// half-filled meter, and the label shows lvl + 1, so level 0 reads "1". At max level
			// the meter is forced full and the label becomes the localized max text, whatever the
			// interpolation gave. Bosses use a per-avatar XP config and heroes a per-god favor
			// config. Any other faction leaves the row unchanged.
			if (ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
			{
				BossXpConfig bossXp = GameManagers.Progression.Gods.GetBossXpConfig(ProgressionManager.CurrentAvatarType);
				GodProgress godProg = GameManagers.Progression.Gods.GetGodProgress((int)provider);
				int lvl = bossXp.FindCurrentLevel(godProg.favor);
				float per = Mathf.InverseLerp(bossXp.GetXpThreshold(lvl), bossXp.GetXpThreshold(lvl + 1), godProg.favor);
                fill.fillAmount = bossXp.IsMaxLevel(lvl) ? 1 : per;
                level.text = bossXp.IsMaxLevel(lvl) ? LocalizationManager.Instance.TryGetLocalizedText(maxLevelLocaleString) : (lvl + 1).ToString();
			} 
			else if (ProgressionManager.CurrentFaction == PlayerFaction.HERO)
			{
				GodFavorData godCfg = GameManagers.Progression.Gods.GetGodFavorConfig(provider);
				GodProgress godProg = GameManagers.Progression.Gods.GetGodProgress((int)provider);
				int lvl = godCfg.FindCurrentLevel(godProg.favor);
				float per = Mathf.InverseLerp(godCfg.GetFavorThreshold(lvl), godCfg.GetFavorThreshold(lvl + 1), godProg.favor);
                fill.fillAmount = godCfg.IsMaxLevel(lvl) ? 1 : per;
                level.text = godCfg.IsMaxLevel(lvl) ? LocalizationManager.Instance.TryGetLocalizedText(maxLevelLocaleString) : (lvl + 1).ToString();
			}
		}

		private void SetupProgressionProgress()
		{
			// Counts the current avatar's unlocked items, the items it could unlock now, and the
			// total from its customization entry. The two cases differ only in which customization
			// list holds the total.
			int unlocked = 0;
			int unlockable = 0;
			int total = 0;

			switch (ProgressionManager.CurrentFaction)
			{
				case PlayerFaction.BOSS:
					unlocked = ProgressionManager.GetAllUnlockedElements(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).Count;
					unlockable = ProgressionManager.GetAllPotentialNewElements(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).Count;
					total = ProgressionManager.BossCustomizations.Find(c => c.AvatarType == ProgressionManager.CurrentAvatarType).GetTotalItemCount();
					break;
				case PlayerFaction.HERO:
					unlocked = ProgressionManager.GetAllUnlockedElements(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).Count;
					unlockable = ProgressionManager.GetAllPotentialNewElements(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).Count;
					total = ProgressionManager.VikingCustomizations.Find(c => c.AvatarType == ProgressionManager.CurrentAvatarType).GetTotalItemCount();
					break;
			}

			// The front bar shows unlocked / total, and the bar behind it shows (unlocked +
			// unlockable) / total. Example: 3 unlocked, 2 unlockable and 10 total give 0.3 and 0.5
			// with the label "3/10". A total of 0 draws both bars full and the label "0/0", which
			// avoids dividing by zero.
			if (total > 0)
			{
				totalProgressBar.fillAmount = (float) unlocked / total;
				totalProgressBarUnlocked.fillAmount = (float)(unlockable + unlocked) / total;
				totalProgressText.text = string.Format(c_progFormat, unlocked, total);
			}
			else
			{
				totalProgressBar.fillAmount = 1;
				totalProgressBarUnlocked.fillAmount = 1;
				totalProgressText.text = string.Format(c_progFormat, 0, 0);
			}
			// Set for either faction but read only in the boss branch of UpdateSelection.
			_unlockableBossItems = unlockable > 0;
		}

        /// <summary>
        /// Call only after the indices and ProgressionManager's selection agree, since the meters
        /// and progress read ProgressionManager while the rest reads the indices.
        /// </summary>
        private void UpdateSelection()
        {
			SetupMeters();
			SetupProgressionProgress();

            // All travel buttons are hidden first, so only the selected faction's button ends up
            // visible.
            jotunheimButton.gameObject.SetActive(false);
            jotunheimButton_Disabled.gameObject.SetActive(false);
            valhallaButton.gameObject.SetActive(false);

            switch (_selectedFaction)
			{ 
				case PlayerFaction.BOSS:
					// Switches the pedestal to the chosen boss avatar while keeping its current
					// upgraded state.
					CustomizationPedestalBoss.Instance.Activate(ProgressionManager.BossCustomizations[_cusBossAvIdx].AvatarType, CustomizationPedestalBoss.Instance.IsUpgraded);
					CustomizationPedestalBoss.Instance.Focus();
					characterName.text = ProgressionManager.BossCustomizations[_cusBossAvIdx].FormalName;
					scrollText.text = string.Format("{0}\n\n{1}\n\n\n\n",
						LocalizationManager.Instance.TryGetLocalizedText(ProgressionManager.BossCustomizations[_cusBossAvIdx].DetailedDescription),
						LocalizationManager.Instance.TryGetLocalizedText(ProgressionManager.BossCustomizations[_cusBossAvIdx].SecondaryDetailedDescription));
                    portrait.sprite = ProgressionManager.BossCustomizations[_cusBossAvIdx].ProfilePicture;
                    // Exactly one of the enabled or disabled Jotunheim buttons shows, depending on
                    // whether any boss item is unlockable now.
                    jotunheimButton.gameObject.SetActive(_unlockableBossItems);
                    jotunheimButton_Disabled.gameObject.SetActive(!_unlockableBossItems);
					break;
				case PlayerFaction.HERO:
					CustomizationPedestalViking.Instance.Activate(ProgressionManager.VikingCustomizations[_cusVikAvIdx].AvatarType);
					CustomizationPedestalViking.Instance.Focus();
					characterName.text = ProgressionManager.VikingCustomizations[_cusVikAvIdx].FormalName;
					scrollText.text = string.Format("{0}\n\n{1}\n\n\n\n",
						LocalizationManager.Instance.TryGetLocalizedText(ProgressionManager.VikingCustomizations[_cusVikAvIdx].DetailedDescription),
						LocalizationManager.Instance.TryGetLocalizedText(ProgressionManager.VikingCustomizations[_cusVikAvIdx].SecondaryDetailedDescription));
                    portrait.sprite = ProgressionManager.VikingCustomizations[_cusVikAvIdx].ProfilePicture;
					// Heroes always get the Valhalla button, with no unlockable check.
					valhallaButton.gameObject.SetActive(true);
					break;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
			parentPanel.gameObject.SetActive(true);
			// Only the current faction's index is looked up here; the other keeps its earlier
			// value, which is 0 on first open.
			_selectedFaction = ProgressionManager.CurrentFaction;
			switch (ProgressionManager.CurrentFaction)
			{
				case PlayerFaction.BOSS:
					_cusBossAvIdx = ProgressionManager.BossCustomizations.FindIndex(p => p.AvatarType == ProgressionManager.CurrentAvatarType);
					break;
				case PlayerFaction.HERO:
					_cusVikAvIdx = ProgressionManager.VikingCustomizations.FindIndex(p => p.AvatarType == ProgressionManager.CurrentAvatarType);
					break;
			}
			// Bars are tinted once per activation, before UpdateSelection fills them.
			helBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Hel);
			lokiBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Loki);
			thorBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Thor);
			freyjaBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Freyja);
			idunBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Idun);
			odinBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Odin);
			UpdateSelection();
		}

		/// <summary>
		/// Toggles to the other faction, selects the character last shown for it, then redraws.
		/// </summary>
		public void SwitchFaction()
		{
			if (_selectedFaction == PlayerFaction.BOSS)
			{
				_selectedFaction = PlayerFaction.HERO;
				ProgressionManager.SelectCharacter(PlayerFaction.HERO, ProgressionManager.VikingCustomizations[_cusVikAvIdx].AvatarType);
			}
			else if (_selectedFaction == PlayerFaction.HERO)
			{
				_selectedFaction = PlayerFaction.BOSS;
				ProgressionManager.SelectCharacter(PlayerFaction.BOSS, ProgressionManager.BossCustomizations[_cusBossAvIdx].AvatarType);
			}
			UpdateSelection();
		}

		/// <summary>
		/// Takes an int so a UI button can pass the faction. The value is cast to PlayerFaction,
		/// and anything other than BOSS or HERO does nothing. Each faction sets its travel
		/// destination before the campaign game state is activated.
		/// </summary>
		public void GoToProgression(int playerFaction)
		{
			PlayerFaction faction = (PlayerFaction)playerFaction;
			switch (faction)
			{
				case PlayerFaction.BOSS:
					ProgressionManager.SetCurrentLocation(TravelDestinations.JOTUNHEIM);
					GameState<GameStateCampaign>.Activate();
					break;
				case PlayerFaction.HERO:
					ProgressionManager.SetCurrentLocation(TravelDestinations.VALHALLA);
					GameState<GameStateCampaign>.Activate();
					break;
			}
		}

		public void ChangeCharacter(int direction)
		{
			if (_selectedFaction == PlayerFaction.HERO)
			{
				// Steps through the list with wraparound; adding Count keeps the left operand
				// non-negative for a step of -1. Example: with 4 entries, index 0 and direction -1
				// give (4 + 0 - 1) % 4 = 3, and index 3 with +1 gives 8 % 4 = 0.
				_cusVikAvIdx = (ProgressionManager.VikingCustomizations.Count + _cusVikAvIdx + direction) % ProgressionManager.VikingCustomizations.Count;
				ProgressionManager.SelectCharacter(PlayerFaction.HERO, ProgressionManager.VikingCustomizations[_cusVikAvIdx].AvatarType);
			}
			else if (_selectedFaction == PlayerFaction.BOSS)
			{
				_cusBossAvIdx = (ProgressionManager.BossCustomizations.Count + _cusBossAvIdx + direction) % ProgressionManager.BossCustomizations.Count;
				ProgressionManager.SelectCharacter(PlayerFaction.BOSS, ProgressionManager.BossCustomizations[_cusBossAvIdx].AvatarType);
			}
			UpdateSelection();
		}

		public override void OnBackPressed()
		{
			// Runs as a coroutine so the wheel menu can appear after a delay.
			StartCoroutine(GoBackRoutine());
		}

		private IEnumerator GoBackRoutine()
		{
			parentPanel.gameObject.SetActive(false);

			switch (_selectedFaction)
			{
				case PlayerFaction.BOSS:
					CustomizationPedestalBoss.Instance.UnFocus();
					CustomizationPedestalBoss.Instance.Deactivate();
					break;
				case PlayerFaction.HERO:
					CustomizationPedestalViking.Instance.UnFocus();
					CustomizationPedestalViking.Instance.Deactivate();
					break;
			}

			((MainMenuManager)MenuManager.Instance).goWheelSelection.Invoke();

			// Waits one second after the wheel-selection event is invoked before showing the wheel
			// menu.
			yield return new WaitForSeconds(1f);

			SimpleMenu<MainMenu_Wheel>.Show();
		}
	}
}
