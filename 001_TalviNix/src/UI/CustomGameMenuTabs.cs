/*
 * Provides the custom-game lobby menu's tabs, which let the player change match parameters found
 * in GameManagers.CustomParams.SerialisedModifiables without writing them until the menu closes.
 * ParamFloatVar, CharFlagPairVar and DropdownHandler each hold a staged value beside a parameter
 * and mark it dirty when it changes. Apply writes the staged value into the parameter, Reset
 * reloads it from the parameter, and Revert stages the parameter's original value. Each tab builds
 * its wrappers or looks up its parameters once in Setup and wires the UI listeners. OnResetTab
 * stages the original values, and OnCloseParentMenu either discards staged edits or writes them,
 * refreshing the lobby layout where the tab does so.
 */
using System;
using System.Collections.Generic;
using TalviNix.CustomParameters;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    /// <summary>
    /// Staged copy of one float parameter: slider edits go to Value and reach the parameter only
    /// through Apply, so closing with discard leaves the parameter untouched.
    /// </summary>
    public class ParamFloatVar
    {
        /// <summary>
        /// Wrapped parameter; read for the current and original values and written only in Apply.
        /// </summary>
        private SerialisedModifiableFloat _floatParam;
        /// <summary>
        /// Overwritten by the constructor with the parameter's current value, so -1 is never seen
        /// after construction.
        /// </summary>
        private float _assignedValue = -1.0f;
        /// <summary>
        /// Set only when Value actually changes and cleared by Reset and Apply; Apply writes
        /// nothing while it is false.
        /// </summary>
        private bool _dirty = false;

        public float Value
        {
            get { return _assignedValue; }
            set
            {
                // Assigning the same float again leaves the dirty flag as it was.
                if (_assignedValue != value)
                {
                    _dirty = true;
                    _assignedValue = value;
                }
            }
        }

        public bool IsDirty { get { return _dirty; } }
        /// <summary>
        /// Reports whether the wrapped parameter itself differs from its original, independent of
        /// anything staged here.
        /// </summary>
        public bool FactoryDirty { get { return _floatParam.IsModified; } }
        public float OriginalValue { get { return _floatParam.OriginalValue; } }

        /// <summary>
        /// Drops the staged edit and reloads the parameter's present value, which can differ from
        /// OriginalValue if an earlier Apply changed it.
        /// </summary>
        public void Reset()
        {
            _dirty = false;
            _assignedValue = _floatParam.Value;
        }

        /// <summary>
        /// Goes through the Value setter, so the original is staged and marked dirty only if it
        /// differs from the staged value; the parameter changes on the next Apply.
        /// </summary>
        public void Revert()
        {
            Value = _floatParam.OriginalValue;
        }

        /// <summary>
        /// A clean wrapper writes nothing, so calling Apply on every wrapper only touches edited
        /// ones.
        /// </summary>
        public void Apply()
        {
            if (_dirty)
            {
                _floatParam.Value = _assignedValue;
                _dirty = false;
            }
        }

        public ParamFloatVar(SerialisedModifiableFloat floatParam)
        {
            _floatParam = floatParam;
            _assignedValue = floatParam.Value;
        }
    }


    /// <summary>
    /// Staged on/off state for one character, backed by two bool parameters from the same host: a
    /// bot flag that follows the staged value directly and a player flag that is only true when the
    /// value is true and the character is owned.
    /// </summary>
    public class CharFlagPairVar
    {
        private SerialisedModifiableBool _botFlag;
        private SerialisedModifiableBool _playerFlag;
        private bool _assignedValue = false;
        private bool _dirty = false;
        /// <summary>
        /// Ownership gate for the player flag; false until the Owned setter runs.
        /// </summary>
        private bool _owned = false;

        public bool Value
        {
            get { return _assignedValue; }
            set
            {
                if (_assignedValue != value)
                {
                    _dirty = true;
                    _assignedValue = value;
                }
            }
        }

        /// <summary>
        /// Setting ownership writes the player flag at once, not at Apply: an unowned character
        /// gets its player flag cleared immediately, while an owned one keeps its current player
        /// flag.
        /// </summary>
        public bool Owned
        {
            set
            {
                _owned = value;
                _botFlag.Value = _botFlag.Value;
                _playerFlag.Value = _playerFlag.Value && _owned;
            }

            get { return _owned; }
        }

        /// <summary>
        /// A character counts as available if either flag was originally set.
        /// </summary>
        public bool OriginalAvailable
        {
            get
            {
                return _botFlag.OriginalValue || _playerFlag.OriginalValue;
            }
        }

        public bool IsDirty
        {
            get { return _dirty; }
        }

        public bool FactoryDirty
        {
            get { return _botFlag.IsModified || _playerFlag.IsModified; }
        }

        /// <summary>
        /// Reloads from the bot flag only; the player flag is derived from it and ownership when
        /// applied.
        /// </summary>
        public void Reset()
        {
            _dirty = false;
            _assignedValue = _botFlag.Value;
        }

        /// <summary>
        /// Stages the original availability, so a character with only its player flag originally on
        /// is staged as enabled.
        /// </summary>
        public void Revert()
        {
            Value = OriginalAvailable;
        }

        /// <summary>
        /// Example: staged true with _owned false writes bot flag true and player flag false.
        /// </summary>
        public void Apply()
        {
            if (_dirty)
            {
                _botFlag.Value = _assignedValue;
                _playerFlag.Value = _assignedValue && _owned;
                _dirty = false;
            }
        }

        /// <summary>
        /// Scans every serialised parameter whose host tag equals compatibleContainer and keeps the
        /// ones whose field tags are BotFlag and PlayerFlag; the staged value starts from the bot
        /// flag.
        /// </summary>
        public CharFlagPairVar(string compatibleContainer)
        {
            for(int i = 0, count = GameManagers.CustomParams.SerialisedModifiables.Count; i < count; i++)
            {
                if (GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag.Equals(compatibleContainer))
                {
                    if (GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("BotFlag"))
                    {
                        _botFlag = (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i];
                        _assignedValue = _botFlag.Value;
                    }
                    else if (GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("PlayerFlag"))
                    {
                        _playerFlag = (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i];
                    }
                }
            }
        }
    }


    /// <summary>
    /// Links a Unity Dropdown to an int parameter, translating between dropdown indices and
    /// parameter values through an optional table, and staging the index until Apply.
    /// </summary>
    public class DropdownHandler
    {
        private int _assigenedValue;
        private int _id;

        private bool _IsDirty = false;
        private Dropdown _dropdownPrefab;
        private Dropdown _currDd;
        /// <summary>
        /// Dropdown index to parameter value; null means the index is used as the value.
        /// </summary>
        private Dictionary<int, int> _optionTable;
        /// <summary>
        /// Reverse of _optionTable, built by SetOptionTable.
        /// </summary>
        private Dictionary<int, int> _valueTable;
        private SerialisedModifiableInt _modifParam;



        /// <summary>
        /// Called with this handler's id and the new index each time the dropdown reports a change.
        /// </summary>
        public Action<int, int> DropdownAction;

        public int Id { get { return _id; } }
        public Dropdown Dropdown { get { return _currDd; } }

        /// <summary>
        /// Holds a dropdown index, not a parameter value; ParamValue gives the translated value.
        /// </summary>
        public int AssignedValue
        {
            get { return _assigenedValue; }
            set
            {
                if (value != _assigenedValue)
                {
                    _assigenedValue = value;
                    _IsDirty = true;
                    // Assigning the dropdown raises its onValueChanged when the index changes,
                    // which reenters _OnDropdownEvent; by then _assigenedValue already equals the
                    // index, so the setter stops there, but DropdownAction is still invoked.
                    _currDd.value = _assigenedValue;
                    _currDd.RefreshShownValue();
                }
            }
        }
        public int ParamValue { get { return FromValueToParam(_assigenedValue); } }
        public bool FactoryDirty { get { return _modifParam.IsModified; } }
        public bool IsDirty { get { return _IsDirty; } }

        /// <summary>
        /// With no table the parameter value is used as the index; with a table, a value missing
        /// from it throws KeyNotFoundException.
        /// </summary>
        public int FromParamToValue(int param)
        {
            if (_valueTable == null)
                return param;

            return _valueTable[param];
        }

        /// <summary>
        /// Example: with table {0:30, 1:60}, index 1 becomes 60 and FromParamToValue(30) gives
        /// index 0.
        /// </summary>
        public int FromValueToParam(int value)
        {
            if (_optionTable == null)
                return value;

            return _optionTable[value];
        }

        /// <summary>
        /// Builds the reverse table too; two indices mapping to the same value make Dictionary.Add
        /// throw ArgumentException, so the table's values must be distinct.
        /// </summary>
        public void SetOptionTable(Dictionary<int, int> optionTable)
        {
            _optionTable = optionTable;
            _valueTable = new Dictionary<int, int>();

            foreach (KeyValuePair<int, int> kvp in _optionTable)
            {
                _valueTable.Add(kvp.Value, kvp.Key);
            }
        }

       /// <summary>
       /// Registers the change listener before anything else; the fallback font is applied to
       /// caption and item text only if LocalizationManager has one.
       /// </summary>
       public  DropdownHandler(int id, Dropdown dropdown, SerialisedModifiableInt modifParam)
        {
            _id = id;
            _currDd = dropdown;
            _modifParam = modifParam;

            dropdown.onValueChanged.AddListener(_OnDropdownEvent);

            if (LocalizationManager.Instance.FallbackFont)
            {
                dropdown.captionText.font = LocalizationManager.Instance.FallbackFont;
                dropdown.itemText.font = LocalizationManager.Instance.FallbackFont;
            }
        }

        /// <summary>
        /// Writes the translated value whether or not anything was edited.
        /// </summary>
        public void Apply()
        {
            _IsDirty = false;
            _modifParam.Value = FromValueToParam(_assigenedValue);
        }

        /// <summary>
        /// The setter may mark the handler dirty, so the flag is cleared afterwards to show the
        /// dropdown now matches the parameter.
        /// </summary>
        public void Refresh()
        {
            AssignedValue = FromParamToValue(_modifParam.Value);
            _IsDirty = false;
        }

        /// <summary>
        /// Stages the original value through the setter, so it is marked dirty only if the index
        /// changes.
        /// </summary>
        public void Revert()
        {
            AssignedValue = FromParamToValue(_modifParam.OriginalValue);
        }

        /// <summary>
        /// Stages the original value and marks it dirty; the dropdown is set to the staged index
        /// only when it differs from it.
        /// </summary>
        public void Reset()
        {
            _assigenedValue = FromParamToValue(_modifParam.OriginalValue);
            _IsDirty = true;

            if (_currDd.value != _assigenedValue)
            {
                _currDd.value = _assigenedValue;
                _currDd.RefreshShownValue();
            }
        }

        private void _Reprefab()
        {
            if (_currDd != null)
            {
                UnityEngine.Object.Destroy(_currDd.gameObject);
                _currDd = UnityEngine.Object.Instantiate(_dropdownPrefab, _dropdownPrefab.transform.parent);
                _dropdownPrefab.gameObject.SetActive(false);
            }
            else
            {
                _currDd = UnityEngine.Object.Instantiate(_dropdownPrefab, _dropdownPrefab.transform.parent);
                _currDd.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Listener for user and programmatic changes: stages the new index, then notifies
        /// DropdownAction.
        /// </summary>
        private void _OnDropdownEvent(int i)
        {
            AssignedValue = i;

            if(DropdownAction != null)
            {
                DropdownAction(_id, i);
            }
        }
    }

    /// <summary>
    /// Common base for the tabs below; each override of Setup, OnResetTab and OnCloseParentMenu
    /// calls the base page's version first.
    /// </summary>
    public class CustomGameMenuTab : UIMenuTabPage
    {
    }

    /// <summary>
    /// Two sliders for the boss and hero AI levels; slider values are written back to the int
    /// parameters only when the menu closes without discarding.
    /// </summary>
    public class CustomGameTab_AI : CustomGameMenuTab
    {

        [Header("Parameters")]
        public string containerName = "Game";
        public readonly string bossAiVarTag = "BossAiLevel";
        public readonly string heroAiVarTag = "HeroAiLevel";

        [Header("References")]
        public Slider bossAiLevel;
        public Slider vikingAiLevel;

        private ParamIntVar _bossAiLevel;
        private ParamIntVar _heroAiLevel;

        /// <summary>
        /// Parameter values at the last Setup; restored into the sliders when changes are
        /// discarded.
        /// </summary>
        private int _vikLevCache;
        private int _bossLevCache;
        private bool _slidersConnected = false;

        private SerialisedModifiableInt bossAiVar;
        private SerialisedModifiableInt heroAiVar;

        /// <summary>
        /// The parameter lookup, slider ranges and listeners are done once; every later Setup only
        /// refreshes the caches and slider positions from the current parameter values.
        /// </summary>
        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_slidersConnected)
            {

                // Find returns the first parameter matching both the container name and the field
                // tag; the cast and the range reads below depend on a match being present.
                bossAiVar = (SerialisedModifiableInt)GameManagers.CustomParams.SerialisedModifiables.Find(s => s.HostNameTag.Equals(containerName) && s.FieldNameTag.Equals(bossAiVarTag));
                heroAiVar = (SerialisedModifiableInt)GameManagers.CustomParams.SerialisedModifiables.Find(s => s.HostNameTag.Equals(containerName) && s.FieldNameTag.Equals(heroAiVarTag));

                bossAiLevel.minValue = bossAiVar.MinValue;
                bossAiLevel.maxValue = bossAiVar.MaxValue;

                vikingAiLevel.minValue = heroAiVar.MinValue;
                vikingAiLevel.maxValue = heroAiVar.MaxValue;

                bossAiLevel.onValueChanged.AddListener(OnBossLevelChanged);
                vikingAiLevel.onValueChanged.AddListener(OnVikingsLevelChanged);

                _slidersConnected = true;
            }

            _vikLevCache = heroAiVar.Value;
            _bossLevCache = bossAiVar.Value;
            bossAiLevel.value = _bossLevCache;
            vikingAiLevel.value = _vikLevCache;

        }

        public override void OnResetTab()
        {
            base.OnResetTab();

            bossAiLevel.value = bossAiVar.OriginalValue;
            vikingAiLevel.value = heroAiVar.OriginalValue;
        }

        /// <summary>
        /// Without discard, each level is truncated to int (2.7 becomes 2) and written, and the
        /// lobby layout is refreshed only for a level that differs from its parameter.
        /// </summary>
        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            if (discardChanges)
            {
                bossAiLevel.value = _bossLevCache;
                vikingAiLevel.value = _vikLevCache;
            }
            else
            {
                if ((int)bossAiLevel.value != bossAiVar.Value)
                {
                    bossAiVar.Value = (int)bossAiLevel.value;
                    (MenuManager.Instance as LobbyCustomMenuManager).RefreshLobbyLayout();
                }

                if ((int)vikingAiLevel.value != heroAiVar.Value)
                {
                    heroAiVar.Value = (int)vikingAiLevel.value;
                    (MenuManager.Instance as LobbyCustomMenuManager).RefreshLobbyLayout();
                }
            }
        }

        public void OnBossLevelChanged(float level)
        {

        }

        public void OnVikingsLevelChanged(float level)
        {

        }
    }

    /// <summary>
    /// Shows one portrait per boss character that is available in the match; clicking toggles
    /// whether it is enabled, staged in a CharFlagPairVar and applied on close.
    /// </summary>
    public class CustomGameTab_BossLineup : CustomGameMenuTab
    {
        [Header("References")]
        public LineupReference bossLineupPrefab;
        public Color desaturatedColor;
        public Color normalColor;

        //locals
        protected List<LineupReference> _lineupBosses;
        private AvatarLobbyConfiguration[] _allBossChars;
        /// <summary>
        /// Same order and length as _lineupBosses after Setup, so index i names the same boss in
        /// both lists.
        /// </summary>
        private List<CharFlagPairVar> _charFlags;

        private bool _lineupSet = false;


        /// <summary>
        /// Runs its body only on the first call; the lineup is built once from the boss avatars and
        /// the user's inventory.
        /// </summary>
        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_lineupSet)
            {
                _allBossChars = GameManagers.Avatars.GetAvatars(PlayerFaction.BOSS);
                _charFlags = new List<CharFlagPairVar>();
                _lineupBosses = new List<LineupReference>();

                List<TalviNix.Inventory.ItemAvatarCard> userAvatarCards = GameManagers.Inventory.GetUserItems().GetItems<TalviNix.Inventory.ItemAvatarCard>();


                int upgradedCharsCount = 0;

                for (int i = 0; i < _allBossChars.Length; i++)
                {
                    // Each entry is a copy of the prefab under the prefab's parent; the prefab
                    // itself is hidden once the loop ends.
                    LineupReference lr = UnityEngine.Object.Instantiate(bossLineupPrefab, bossLineupPrefab.transform.parent);
                    lr.id = i;

                    _lineupBosses.Add(lr);

                    // Flags are looked up by the boss prefix plus a one-based number, so entry 0
                    // reads host prefix+1.
                    CharFlagPairVar flag = new CharFlagPairVar(PlayableCharactersConfig.BossLoadOut._bossPrefix + (lr.id + 1));

                    if (flag != null && flag.OriginalAvailable)
                    {
                        lr.gameObject.SetActive(true);
                        _charFlags.Add(flag);

                        AvatarLobbyConfigurationBoss config = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.BOSS, _lineupBosses[i].id + 1) as AvatarLobbyConfigurationBoss;
                        BossParameters param = MatchMode.Parameters.GetPlayerParameters(PlayerFaction.BOSS, _lineupBosses[i].id + 1) as BossParameters;

                        // Portrait, name and click handler are set only when both the lobby config
                        // and the match parameters exist for this boss.
                        if (config != null && param != null)
                        {
                            upgradedCharsCount++;
                            // Captured per iteration so each button passes its own index into
                            // _charFlags.
                            int callbackId = upgradedCharsCount - 1;

                            _lineupBosses[i].image.sprite = config.portrait;
                            _lineupBosses[i].image.color = flag.Value ? normalColor : desaturatedColor;
                            _lineupBosses[i].nameText.text = LocalizationManager.Instance.TryGetLocalizedText(param.nameTextId);

                            _lineupBosses[i].button.onClick.AddListener(() => { _OnBossSelect(callbackId); });

                            // A boss is owned if the user holds an avatar card for the boss
                            // faction with the same avatar type.
                            Predicate<TalviNix.Inventory.ItemAvatarCard> match = 
                            (card) =>
                            {
                                TalviNix.Inventory.AvatarCardInfo info = (card.info as TalviNix.Inventory.AvatarCardInfo);
                                return (info.avatar.Faction == PlayerFaction.BOSS && info.avatar.avatarType == param.avatarType);
                            }; 
                            _lineupBosses[i].Owned = userAvatarCards.Find(match) != null;
                            // Pushes ownership into the flag pair, which clears its player flag at
                            // once if the boss is not owned.
                            flag.Owned = _lineupBosses[i].Owned;

                        }
                    }
                    else
                    {
                        // Unavailable entries are nulled here and removed after the loop, keeping
                        // _lineupBosses aligned with _charFlags.
                        _lineupBosses[i] = null;
                        lr.gameObject.SetActive(false);
                    }
                }

                _lineupBosses.RemoveAll((LineupReference b) => { return b == null; } );
                bossLineupPrefab.gameObject.SetActive(false);
                _lineupSet = true;
            }
        }

        /// <summary>
        /// Stages each boss's original availability and recolours its portrait; nothing is written
        /// until the menu closes.
        /// </summary>
        public override void OnResetTab()
        {
            base.OnResetTab();

            for (int i = 0; i < _charFlags.Count; i++)
            {
                _charFlags[i].Revert();
                _UpdateBossIcon(i);
            }
        }

        /// <summary>
        /// Enabling always succeeds; disabling goes through _CheckForPossibleToggle.
        /// </summary>
        private void _OnBossSelect(int idx)
        {
            if(_charFlags[idx].Value)
            {
                if (_CheckForPossibleToggle(idx))
                {
                    _charFlags[idx].Value = !_charFlags[idx].Value;
                }
            }
            else
            {
                _charFlags[idx].Value = !_charFlags[idx].Value;
            }

            _UpdateBossIcon(idx);
        }

        /// <summary>
        /// Disabling an unowned boss is always allowed; an owned boss may be disabled only while
        /// another owned boss stays enabled. Example: owned bosses 0 and 1 both on, clicking 0
        /// returns true; with only 0 on it returns false.
        /// </summary>
        private bool _CheckForPossibleToggle(int idx)
        {
            if (_lineupBosses[idx].Owned)
            {
                for (int i = 0; i < _lineupBosses.Count; i++)
                {
                    if (_charFlags[i].Value && i != idx && _lineupBosses[i].Owned)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        private void _UpdateBossIcon(int idx)
        {
            _lineupBosses[idx].image.color = _charFlags[idx].Value ? normalColor : desaturatedColor;
        }

        /// <summary>
        /// Discard reloads each flag from its bot flag parameter and recolours; otherwise every
        /// dirty flag refreshes the lobby layout and is applied.
        /// </summary>
        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            for (int i = 0; i < _charFlags.Count; i++)
            {
                if (discardChanges)
                {
                    _charFlags[i].Reset();
                    _lineupBosses[i].image.color = _charFlags[i].Value ? normalColor : desaturatedColor;
                }
                else
                {
                    if (_charFlags[i].IsDirty)
                    {
                        (MenuManager.Instance as LobbyCustomMenuManager).RefreshLobbyLayout();
                        _charFlags[i].Apply();
                    }
                }
            }
        }
    }
    

    /// <summary>
    /// Four sliders for boss parameters, each applied to every parameter whose host tag contains
    /// containerCommonTag and whose field tag matches: HP, cooldown and rage sliders are
    /// multipliers of each parameter's original value, while the upgrade ratio slider is stored as
    /// is.
    /// </summary>
    public class CustomGameTab_BossSettings : CustomGameMenuTab
    {
        [Header("Parameters")]
        public string containerCommonTag = "Boss";
        public readonly string bossUpgradeRatioTag = "BossUpgradeHpRatio";
        public readonly string gadgetCdTag = "BossGadgetCd";
        public readonly string bossRageGainMultiplierTag = "BossRageGainMulty";
        public readonly string bossHpTag = "HitPoints";
        public readonly string bossMinHpTag = "MinHitPoints";

        

        [Header("Lifepool Slider")]
        public Slider upgradeRatioSlider;
        public Text upgradeRatioText;

        [Header("Ability Slider")]
        public Slider gadgetCdSlider;
        public Text gadgetText;

        [Header("Rage Slider")]
        public Slider rageAmmountSlider;
        public Text rageText;

        [Header("Hitpoints Slider")]
        public Slider hitPointsSlider;
        public Text hitPoints;

        // locals
        private bool _tabSetup = false;


        /// <summary>
        /// Several hosts can share a field tag, so each list can hold more than one wrapper; the
        /// sliders display the first entry of each list.
        /// </summary>
        private List<ParamFloatVar> _gadgetCdParams;
        private List<ParamFloatVar> _rageParams;
        private List<ParamFloatVar> _hpParams;
        private List<ParamFloatVar> _minHpParams;
        private List<ParamFloatVar> _upgradeParams;

        /// <summary>
        /// Multicast delegates collecting Apply, Reset and Revert from every wrapper, so one call
        /// acts on all of them.
        /// </summary>
        private System.Action _OnApply;
        private System.Action _OnReset;
        private System.Action _OnRevert;

        /// <summary>
        /// Wrappers and listeners are built only on the first call; later calls do nothing beyond
        /// the base Setup.
        /// </summary>
        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_tabSetup)
            {
                _gadgetCdParams = new List<ParamFloatVar>();
                _rageParams = new List<ParamFloatVar>();
                _hpParams = new List<ParamFloatVar>();
                _upgradeParams = new List<ParamFloatVar>();
                _minHpParams = new List<ParamFloatVar>();

                for (int i = 0, count = GameManagers.CustomParams.SerialisedModifiables.Count; i < count; i++)
                {
                    ISerialisedModifiableParam param = GameManagers.CustomParams.SerialisedModifiables[i];

                    // Contains, not Equals, so any host whose tag includes the common tag is
                    // matched.
                    if (param.HostNameTag.Contains(containerCommonTag))
                    {
                        ParamFloatVar fVar = null;

                        if (param.FieldNameTag.Equals(bossUpgradeRatioTag))
                        {
                            fVar = new ParamFloatVar((SerialisedModifiableFloat)param);
                            _upgradeParams.Add(fVar);
                        }
                        else if (param.FieldNameTag.Equals(bossRageGainMultiplierTag))
                        {
                            fVar = new ParamFloatVar((SerialisedModifiableFloat)param);
                            _rageParams.Add(fVar);
                        }
                        else if (param.FieldNameTag.Equals(gadgetCdTag))
                        {
                            fVar = new ParamFloatVar((SerialisedModifiableFloat)param);
                            _gadgetCdParams.Add(fVar);
                        }
                        else if (param.FieldNameTag.Equals(bossHpTag))
                        {
                            fVar = new ParamFloatVar((SerialisedModifiableFloat)param);
                            _hpParams.Add(fVar);
                        }
                        else if (param.FieldNameTag.Equals(bossMinHpTag))
                        {
                            fVar = new ParamFloatVar((SerialisedModifiableFloat)param);
                            _minHpParams.Add(fVar);
                        }

                        // A matching host with an unrelated field tag leaves fVar null and is not
                        // registered.
                        if (fVar != null)
                        {
                            _OnApply += fVar.Apply;
                            _OnReset += fVar.Reset;
                            _OnRevert += fVar.Revert;
                        }

                    }
                }

                // Run before the listeners are attached, so positioning the sliders here does not
                // write back into the parameters.
                UpdateSliderVisuals();

                upgradeRatioSlider.onValueChanged.AddListener(OnSliderUpgradeRatio);
                hitPointsSlider.onValueChanged.AddListener(OnSliderHp);
                rageAmmountSlider.onValueChanged.AddListener(OnSliderRage);
                gadgetCdSlider.onValueChanged.AddListener(OnSliderGadgets);

                _tabSetup = true;
            }
        }

        /// <summary>
        /// Reverts every wrapper, then repositions the sliders; a slider whose value changes raises
        /// its listener, which sets every parameter in that group to the first one's ratio.
        /// </summary>
        public override void OnResetTab()
        {
            base.OnResetTab();

            if (_OnRevert != null)
                _OnRevert();

            UpdateSliderVisuals();
        }

        /// <summary>
        /// Discard reloads each wrapper from its parameter; otherwise edited wrappers are written.
        /// The sliders are repositioned either way.
        /// </summary>
        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            if (discardChanges)
            {
                if (_OnReset != null)
                    _OnReset();
            }
            else
            {   
                if (_OnApply != null)
                    _OnApply();
            }

            UpdateSliderVisuals();
        }

        /// <summary>
        /// Requires at least one wrapper in each list, since element 0 is read. Example: original
        /// HP 1000 and staged 1500 put the HP slider at 1.5, shown as "1.5 x"; an upgrade ratio of
        /// 0.259 is shown as "25%" because the cast truncates.
        /// </summary>
        private void UpdateSliderVisuals()
        {
            upgradeRatioSlider.value = _upgradeParams[0].Value;
            hitPointsSlider.value = _hpParams[0].Value / _hpParams[0].OriginalValue;
            rageAmmountSlider.value = _rageParams[0].Value / _rageParams[0].OriginalValue;
            gadgetCdSlider.value = _gadgetCdParams[0].Value / _gadgetCdParams[0].OriginalValue;

            hitPoints.text = string.Format("{0}", hitPointsSlider.value.ToString("0.0 x"));
            upgradeRatioText.text = string.Format("{0}%", (int)(upgradeRatioSlider.value*100));
            rageText.text = string.Format("{0}", rageAmmountSlider.value.ToString("0.0 x"));
            gadgetText.text = string.Format("{0}", gadgetCdSlider.value.ToString("0.0 x"));
        }

        private void OnSliderUpgradeRatio(float value)
        {
            for (int i = 0; i < _upgradeParams.Count; i++)
            {
                _upgradeParams[i].Value = value;
            }

            upgradeRatioText.text = string.Format("{0}%", (int)(value * 100));
        }

        /// <summary>
        /// Scales HP and minimum HP by the same factor so they keep their original proportion: at
        /// 1.5, an original of 1000 becomes 1500 and a minimum of 200 becomes 300.
        /// </summary>
        private void OnSliderHp(float value)
        {
            for(int i = 0; i < _hpParams.Count; i++)
            {
                _hpParams[i].Value = value * _hpParams[i].OriginalValue;
            }

            for (int i = 0; i < _minHpParams.Count; i++)
            {
                _minHpParams[i].Value = value * _minHpParams[i].OriginalValue;
            }


            hitPoints.text = string.Format("{0}", value.ToString("0.0 x"));
        }

        /// <summary>
        /// The label is built from the slider's own value rather than the argument, which match
        /// when called from onValueChanged.
        /// </summary>
        private void OnSliderRage(float value)
        {
            for (int i = 0; i < _rageParams.Count; i++)
            {
                _rageParams[i].Value = value * _rageParams[i].OriginalValue;
            }

            rageText.text = string.Format("{0}", rageAmmountSlider.value.ToString("0.0 x"));
        }

        /// <summary>
        /// Every cooldown parameter becomes the slider value times its own original, so a factor of
        /// 0.5 halves each one.
        /// </summary>
        private void OnSliderGadgets(float value)
        {
            for (int i = 0; i < _gadgetCdParams.Count; i++)
            {
                _gadgetCdParams[i].Value = value * _gadgetCdParams[i].OriginalValue;
            }

            gadgetText.text = string.Format("{0}", value.ToString("0.0 x"));
        }


    }
}
