/*
 * Builds the lobby setup tab: one boss dropdown and, for each viking slot, a hero dropdown paired
 * with a rage dropdown, each wrapped in a DropdownHandler. Setup fills the option lists once,
 * mapping each option index to an avatar type, and refreshes every handler on each call. Picking a
 * hero rebuilds that slot's rage list through the handler's DropdownAction callback. When the
 * parent menu closes, the handlers are either reverted or, if dirty, applied after a lobby layout
 * refresh. vikingsLineup, ragesLineup and both handler lists are indexed by the same slot number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class CustomGameTab_LobbySetup : CustomGameMenuTab
    {
        [Header("References")]
        public Dropdown bossLineup;
        /// <summary>
        /// Needs at least as many entries as vikingsLineup, because slot i reads ragesLineup[i].
        /// </summary>
        public Dropdown[] vikingsLineup;
        public Dropdown[] ragesLineup;
        public Sprite dropdownElmSprite;

        [Header("Parameters")]
        public string textTagAnyone = "menu_customgame_anyone";
        public string textTagEmpty = "menu_customgame_empty";
        public string textTagHuman = "menu_customgame_human";
        /// <summary>
        /// Localization tag whose text comes before every boss and hero option name, formatted as
        /// "prefix - name".
        /// </summary>
        public string textPrefixBot = "menu_customgame_botprefix";

        /// <summary>
        /// Set after the first Setup, so option lists and handlers are built only once.
        /// </summary>
        private bool _tabReady;
        private bool _tabLobbyReady;

        private DropdownHandler _bossHandler;
        private List<DropdownHandler> _vikingHandlers;
        private List<DropdownHandler> _rageHandlers;
        /// <summary>
        /// Maps a hero dropdown option index to an avatar type: 0 for anyone, -1 for empty, then
        /// one entry per available hero. It is rebuilt for each slot, so the field holds the table
        /// of the last slot populated.
        /// </summary>
        private Dictionary<int, int> _optionHeroesTable;
        /// <summary>
        /// Maps a boss dropdown option index to a boss avatar type, with index 0 (anyone) mapped to
        /// 0.
        /// </summary>
        private Dictionary<int, int> _optionBossesTable;
        private Dictionary<int, int> _rangeRageTable;
        private Dictionary<int, int> _meleeRageTable;

        /// <summary>
        /// Shared option entries created by _InitDefaults and reused by every dropdown.
        /// </summary>
        private Dropdown.OptionData c_anyone, c_human, c_empty;

        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_tabReady)
            {
                // Assign OptionData objects
                _InitDefaults();

                // The boss list starts with c_anyone, so _InitDefaults must run before this.
                _PopulateBossLineup();

                for (int i = 0; i < vikingsLineup.Length; i++)
                {
                    // Creates the hero and rage handlers for slot i. _RepopulateRageLineup reads
                    // them by index, so it must come after this call.
                    _PopulateVikingLineup(i);

                    _RepopulateRageLineup(i);

                    // From now on, each hero change rebuilds this slot's rage list.
                    _vikingHandlers[i].DropdownAction += OnVikingDropdownValue;
                }

                _tabReady = true;
            }

            // Runs on every Setup, not only the first, so the dropdowns show the current handler
            // state.
            _bossHandler.Refresh();
            for (int i = _vikingHandlers.Count - 1; i >= 0; i--)
            {
                _vikingHandlers[i].Refresh();
                _rageHandlers[i].Refresh();
            }
        }

        /// <summary>
        /// id is used as the slot index the handler was created with; value is not used here.
        /// </summary>
        public void OnVikingDropdownValue(int id, int value)
        {
            _RepopulateRageLineup(id);
        }

        public override void SetHighlight(bool hlState)
        {
            base.SetHighlight(hlState);

            // Update visibility
            _bossHandler.Dropdown.Hide();
            // Every open dropdown list is closed, whether the tab gains or loses the highlight.
            for (int i = _vikingHandlers.Count - 1; i >= 0; i--)
            {
                _vikingHandlers[i].Dropdown.Hide();
                _rageHandlers[i].Dropdown.Hide();
            }

            // While the tab is highlighted, the parent menu's exit and apply button listeners are
            // disabled. They are enabled again when the highlight is lost.
            if (hlState)
            {
                ((CustomGameMenu)ParentMenu).exitButtonListener.enabled = false;
                ((CustomGameMenu)ParentMenu).applyButtonListener.enabled = false; 
            }
            else
            {
                ((CustomGameMenu)ParentMenu).exitButtonListener.enabled = true;
                ((CustomGameMenu)ParentMenu).applyButtonListener.enabled = true; 
            }
        }

        /// <summary>
        /// Plays the back sound, then hands off to the parent menu's back handling, so closing the
        /// dropdown also leaves the menu.
        /// </summary>
        public void HideDropdown()
        {
            // Attach to button that if we close the dropdown will exit path too
            SoundManager.Play(SoundManager.UIEvent.Back);
            ((CustomGameMenu)ParentMenu).OnBackPressed();
        }

        /// <summary>
        /// Handles defaustsettings shared applying action for Tab lobby 
        /// so that we can apply each tab's settings avoiding confusions
        /// </summary>
        public void ApplySettings()
        {
            // Closes the boss dropdown list before the parent menu submits.
            bossLineup.Hide();
            ((CustomGameMenu)ParentMenu).OnSubmit();
        }

        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            // Discarding reverts every handler through OnResetTab. Keeping applies only the
            // handlers that report IsDirty.
            if (discardChanges)
            {
                OnResetTab();
            }
            else
            {
                // Check dirtiness
                if (_bossHandler.IsDirty)
                {
                    ((LobbyCustomMenuManager)MenuManager.Instance).RefreshLobbyLayout();
                    // Applied right after the lobby layout refresh above.
                    _bossHandler.Apply();
                }
                for (int i = _vikingHandlers.Count - 1; i >= 0; i--)
                {
                    // A hero and its rage are applied together when either one changed, so the
                    // pair stays consistent.
                    if (_vikingHandlers[i].IsDirty || _rageHandlers[i].IsDirty)
                    {
                        ((LobbyCustomMenuManager)MenuManager.Instance).RefreshLobbyLayout();
                        _vikingHandlers[i].Apply();
                        _rageHandlers[i].Apply();
                    }
                }
            }
        }

        public override void OnResetTab()
        {
            base.OnResetTab();

            // Reset possible changes
            _bossHandler.Revert();
            for (int i = _vikingHandlers.Count - 1; i >= 0; i--)
            {
                _vikingHandlers[i].Revert();
                _rageHandlers[i].Revert();
            }
        }

        #region Lobby - All Players Logic
        /// <summary>
        /// Localise data for dropdown
        /// </summary>
        private void _InitDefaults()
        {
            // Called only once from Setup, so these texts use the language that is active at the
            // first Setup.
            c_anyone = new Dropdown.OptionData()
            {
                image = dropdownElmSprite,
                text = LocalizationManager.Instance.TryGetLocalizedText(textTagAnyone)
            };

            c_human = new Dropdown.OptionData()
            {
                image = dropdownElmSprite,
                text = LocalizationManager.Instance.TryGetLocalizedText(textTagHuman)
            };

            c_empty = new Dropdown.OptionData()
            {
                image = dropdownElmSprite,
                text = LocalizationManager.Instance.TryGetLocalizedText(textTagEmpty)
            };
        }

        private void _PopulateBossLineup()
        {
            // Handler id 0 and the boss slot's MenuOption tie this dropdown to the lobby's boss
            // setting.
            _bossHandler = new DropdownHandler(0, bossLineup, ((LobbyCustomMenuManager)MenuManager.Instance).GetBossSlotOption().MenuOption);

            List<Dropdown.OptionData> bossOptions = new List<Dropdown.OptionData>
            {
                c_anyone
            };

            // Each key equals an option index: every boss is added with the table's current count
            // as its key, which matches its position in bossOptions. Example: if the available
            // bosses have avatar types 3 and 5, the table is {0:0, 1:3, 2:5}.
            _optionBossesTable = new Dictionary<int, int>() { { 0, 0 } };

            var bosses = GameManagers.Avatars.GetAvatars(PlayerFaction.BOSS);

            for (int i = 0; i < bosses.Length; i++)
            {
                var player = new CharFlagPairVar(PlayableCharactersConfig.BossLoadOut._bossPrefix + bosses[i].avatarType);
                // Only bosses whose OriginalAvailable flag is set become options.
                if (player.OriginalAvailable)
                {
                    var b = (BossParameters)MatchMode.Parameters.GetPlayerParameters(PlayerFaction.BOSS, bosses[i].avatarType);

                    // Localize names
                    var data = new Dropdown.OptionData()
                    {
                        image = dropdownElmSprite,
                        text = string.Format("{0} - {1}", LocalizationManager.Instance.TryGetLocalizedText(textPrefixBot),
                            LocalizationManager.Instance.TryGetLocalizedText(b.nameTextId))
                    };

                    bossOptions.Add(data);
                    _optionBossesTable.Add(_optionBossesTable.Count, b.avatarType);
                }
            }

            _bossHandler.Dropdown.AddOptions(bossOptions);
            _bossHandler.SetOptionTable(_optionBossesTable);
        }

        private void _PopulateVikingLineup(int idx)
        {
            // Hero slot options are requested with idx + 1, so dropdown 0 reads hero slot 1.
            var vikingDropdownHdlr = new DropdownHandler(idx, vikingsLineup[idx],
                ((LobbyCustomMenuManager)MenuManager.Instance).GetHeroSlotOptions(idx + 1).MenuOption);

            if (_vikingHandlers == null)
            {
                _vikingHandlers = new List<DropdownHandler>();
            }
            _vikingHandlers.Add(vikingDropdownHdlr);

            // A fresh table is built for each slot and replaces the previous slot's table in the
            // shared field.
            _optionHeroesTable = new Dictionary<int, int>();

            List<Dropdown.OptionData> vikingOpts = new List<Dropdown.OptionData>
            {
                c_anyone,
                c_empty
            };
            // Index 0 (anyone) maps to 0 and index 1 (empty) maps to -1. _RepopulateRageLineup
            // hides the rage dropdown for these two values.
            _optionHeroesTable.Add(0, 0);
            _optionHeroesTable.Add(1, -1);

            var vikings = GameManagers.Avatars.GetAvatars(PlayerFaction.HERO);
            for (int i = 0; i < vikings.Length; i++)
            {
                var viking = new CharFlagPairVar(PlayableCharactersConfig.HeroLoadOut._heroPrefix + vikings[i].avatarType);
                if (viking.OriginalAvailable)
                {
                    var h = (HeroParameters)MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, vikings[i].avatarType);

                    // Localize names
                    var data = new Dropdown.OptionData()
                    {
                        image = dropdownElmSprite,
                        text = string.Format("{0} - {1}", LocalizationManager.Instance.TryGetLocalizedText(textPrefixBot),
                            LocalizationManager.Instance.TryGetLocalizedText(h.heroName))
                    };

                    // The key is taken before the Add below, so it equals the new option's index.
                    // With the two fixed entries in front, the first hero lands at index 2.
                    _optionHeroesTable.Add(vikingOpts.Count, h.avatarType);
                    vikingOpts.Add(data);
                }
            }

            vikingDropdownHdlr.Dropdown.AddOptions(vikingOpts);
            vikingDropdownHdlr.SetOptionTable(_optionHeroesTable);

            if (_rageHandlers == null)
            {
                _rageHandlers = new List<DropdownHandler>();
            }

            // The rage dropdown is bound to the same hero slot's MenuOptionExtra. Its options are
            // filled later by _RepopulateRageLineup.
            var rageDropdownHdlr = new DropdownHandler(idx, ragesLineup[idx],
                ((LobbyCustomMenuManager)MenuManager.Instance).GetHeroSlotOptions(idx + 1).MenuOptionExtra);
            _rageHandlers.Add(rageDropdownHdlr);
        }

        private void _RepopulateRageLineup(int idx)
        {
            // A ParamValue of 0 or -1 (anyone or empty) means no specific hero, so there is no
            // rage choice and the rage dropdown is hidden.
            if (_vikingHandlers[idx].ParamValue == 0 || _vikingHandlers[idx].ParamValue == -1)
            {
                ragesLineup[idx].gameObject.SetActive(false);
                return;
            }

            ragesLineup[idx].gameObject.SetActive(true);

            // Get the new viking assigned & populate corresponding rage list
            var theViking = (HeroParameters)MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, _optionHeroesTable[_vikingHandlers[idx].AssignedValue]);

            if (theViking.classType == HeroClassType.melee)
            {
                if (_rangeRageTable == null)
                {
                    _meleeRageTable = new Dictionary<int, int>();
                    for (int i = 0; i < theViking.rageItems.Length; i++)
                    {
                        _meleeRageTable.Add(i + 1, theViking.rageItems[i]);
                    }
                }
            }
            else if(theViking.classType == HeroClassType.range)
            {
                if (_rangeRageTable == null)
                {
                    _meleeRageTable = new Dictionary<int, int>();
                    for (int i = 0; i < theViking.rageItems.Length; i++)
                    {
                        _meleeRageTable.Add(i + 1, theViking.rageItems[i]);
                    }
                }
            }

            // Options are rebuilt from the hero's rageItems, one per item, in array order.
            _rageHandlers[idx].Dropdown.ClearOptions();
            for (int i = 0; i < theViking.rageItems.Length; i++)
            {
                _rageHandlers[idx].Dropdown.options.Add(new Dropdown.OptionData()
                {
                    image = dropdownElmSprite,
                    text = LocalizationManager.Instance.TryGetLocalizedText(MatchMode.Parameters.GetHeroGadget(theViking.rageItems[i]).title)
                });
            }

            // Picks a random rage index; Unity's integer Random.Range excludes its upper bound.
            // Example: three rage items give 0, 1 or 2.
            _rageHandlers[idx].AssignedValue = Random.Range(0, _rageHandlers[idx].Dropdown.options.Count);
            // The value was set in code and the options list was changed directly, so the shown
            // caption has to be refreshed.
            _rageHandlers[idx].Dropdown.RefreshShownValue();
        }
        #endregion
    }
}
