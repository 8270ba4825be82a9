/*
 * Builds the outfits page: a row of category buttons for the current faction and avatar and, for
 * the selected category, a grid of item buttons whose first entry is a None choice with element id
 * 0. _previewConfig starts as a copy of the saved configuration, and choosing an item swaps that
 * category's ids in it and shows the result on the faction's customization pedestal.
 * _currentConfig keeps the saved state used to decide when Apply is offered. Apply and Unlock
 * write the preview back through ProgressionManager, and losing highlight puts the saved
 * configuration back on the pedestal. Category and item buttons are destroyed and recreated on
 * each rebuild, unregistered from and registered with the parent menu each time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TalviNix.UI;
using TalviNix.Utils;
using TalviNix.Progression;
using TMPro;


namespace TalviNix
{
    public class InventoryOutfitsPage : UIMenuTabPage
    {
        [Header("Prefab References")]
        public CustomizationCategoryButton vikingCategoryMenuPrefab;
        public CustomizationCategoryButton bossCategoryMenuPrefab;
        public GameObject itemButtonPrefab;

        [Header("Panels")]
        public GameObject itemsPanel;

        [Header("Parameters")]
        public string defaultElementLocTag = "progress_element_default";
        public string reqFavorLocTag = "progress_required_favor";
        public string reqFavorLocTagGod = "progress_required_favor_god";
        [Header("References")]
        public LocalizedText elementLocalizedName;
        public Text categoryName;
        public Sprite spriteLockedItem, spriteUnlockedItem, spriteBlueprintItem;
        public Color colorUnlocked, colorLocked, colorBlueprint, colorDesaturate;
        public Material desaturateMaterial;
        public GameObject unlockButton, applyButton;
        public TextMeshProUGUI unlockCost;
        public TextMeshProUGUI unlockGodInfoTPro;

        /// <summary>
        /// Ids of every element of the selected category that passed the ownership filter,
        /// including ones hidden by the provider context. _OnSelectItem removes all of them from
        /// the preview, so the preview holds at most one element of the category.
        /// </summary>
        private HashSet<int> _selectedCategoryItems;
        private int _selectedCategoryId;
        /// <summary>
        /// _selectedId is the element currently highlighted (0 for None). _currentItemId is the one
        /// applied in this category when it was last set up or applied.
        /// </summary>
        private int _selectedId, _currentItemId;
        private SelectableElementHelper _selectedItem = null;
        private List<int> _currentConfig;
        private List<int> _previewConfig;
        private List<SelectableElementHelper> _selectableElements;
        private List<int> _newItems;
        private bool _specialGeo;
        private List<CustomizationCategoryButton> _categoryMenus;
        /// <summary>
        /// Starts as NONE so that, for any other current faction, the first highlight rebuilds the
        /// categories.
        /// </summary>
        private PlayerFaction _selectedFaction = PlayerFaction.NONE;
        int _selectedAvatarId;
        private bool _showItemBlueprints;

        private UISelectableState _unlockSelectableState;

        /// <summary>
        /// -1 means no category has been selected yet.
        /// </summary>
        private int _selectedCategoryIdx = -1;
        private Menu _menu;

        /// <summary>
        /// Hides both category templates so only clones appear. The parent must be a UIMenuTab, or
        /// the as cast yields null and reading Menu throws.
        /// </summary>
        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            vikingCategoryMenuPrefab.button.interactable = false;
            bossCategoryMenuPrefab.button.interactable = false;
            vikingCategoryMenuPrefab.gameObject.SetActive(false);
            bossCategoryMenuPrefab.gameObject.SetActive(false);
            
            _categoryMenus = new List<CustomizationCategoryButton>();
            _selectedCategoryIdx = -1;
            _selectedItem = null;
            _showItemBlueprints = true;

            _menu = (ParentMenu as UIMenuTab).Menu;

            _selectedCategoryItems = new HashSet<int>();

            _unlockSelectableState = unlockButton.GetComponent<UISelectableState>();
        }

        /// <summary>
        /// Gaining highlight builds or reopens categories. Losing it shows the saved configuration
        /// on the pedestal and unfocuses it, so an unapplied preview leaves the display.
        /// </summary>
        public override void SetHighlight(bool hlState)
        {
            base.SetHighlight(hlState);

            if (hlState)
            {
                _RefreshCategories();
            }
            else
            {
                // Rereads the saved configuration, which also replaces _currentConfig.
                _currentConfig = new List<int>(ProgressionManager.GetCurrentConfig(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).elementIds);
                switch (ProgressionManager.CurrentFaction)
                {
                    case PlayerFaction.BOSS:
                        CustomizationPedestalBoss.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, _currentConfig);
                        CustomizationPedestalBoss.Instance.UnFocus();

                        break;
                    case PlayerFaction.HERO:
                        CustomizationPedestalViking.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, _currentConfig);
                        CustomizationPedestalViking.Instance.UnFocus();
                        break;
                }
            }
        }

        /// <summary>
        /// Category buttons are rebuilt only when the faction or avatar differs from the last
        /// build. Otherwise the last selected category is reopened, which rebuilds its items and
        /// resets the preview to the saved configuration.
        /// </summary>
        void _RefreshCategories()
        {
            if(ProgressionManager.CurrentFaction != _selectedFaction || ProgressionManager.CurrentAvatarType != _selectedAvatarId)
            {
                _selectedFaction = ProgressionManager.CurrentFaction;
                _selectedAvatarId = ProgressionManager.CurrentAvatarType;

                // Each old button is unregistered from the menu before its object is destroyed.
                for(int cat = 0; cat<_categoryMenus.Count; cat++)
                {
                    _menu.UnregisterSelectable(_categoryMenus[cat].button);
                    Destroy(_categoryMenus[cat].gameObject);
                }
                _categoryMenus.Clear();
                var customizationCategories = ProgressionManager.GetCustomizationCategories(_selectedFaction, _selectedAvatarId);
                if(customizationCategories != null)
                {
                    for(int cat = 0; cat<customizationCategories.Count; cat++)
                    {
                        _categoryMenus.Add(Instantiate(bossCategoryMenuPrefab, bossCategoryMenuPrefab.transform.parent, false));
                        _categoryMenus[cat].OnSubmit = _OnCategoryButton;
                        _categoryMenus[cat].Setup(_selectedFaction, _selectedAvatarId, customizationCategories[cat]);
                        _categoryMenus[cat].gameObject.SetActive(true);
                        // CategoryIndex is the button's position in _categoryMenus, which
                        // _OnCategoryButton passes back to _SelectCategory.
                        _categoryMenus[cat].CategoryIndex = cat;
                        _menu.RegisterSelectable(_categoryMenus[cat].button);
                    }

                    // The pedestal is focused and activated for the new avatar, and every faction
                    // other than BOSS uses the Viking pedestal.
                    switch (_selectedFaction)
                    {
                        case PlayerFaction.BOSS:
                            CustomizationPedestalBoss.Instance.Focus();
                            CustomizationPedestalBoss.Instance.Activate(_selectedAvatarId, CustomizationPedestalBoss.Instance.IsUpgraded);

                            break;
                        default:
                            CustomizationPedestalViking.Instance.Focus();
                            CustomizationPedestalViking.Instance.Activate(_selectedAvatarId);
                            break;
                    }

                    // The first category opens after each rebuild.
                    _SelectCategory(0);
                }
            }
            else
            {
                // Reopens the previously selected category, if one is still present.
                if (_selectedCategoryIdx >= 0 && _selectedCategoryIdx < _categoryMenus.Count)
                {
                    _SelectCategory(_selectedCategoryIdx);
                }
            }
        }

        /// <summary>
        /// Moves the active mark from the previous category (if its index is still valid) to index.
        /// It then rebuilds the items with that category's alternate-preview flag, which the boss
        /// pedestal receives as its geometry argument.
        /// </summary>
        void _SelectCategory(int index)
        {
            if(_selectedCategoryIdx >= 0 && _selectedCategoryIdx < _categoryMenus.Count)
            {
                _categoryMenus[_selectedCategoryIdx].MarkActive(false);
            }
            _selectedCategoryIdx = index;
            _categoryMenus[index].MarkActive(true);

            _SetupItems(_categoryMenus[index].UnlockCategory, _categoryMenus[index].AlternatePreview);
        }

        /// <summary>
        /// Rebuilds the item grid for unlockCategory: old buttons are unregistered and destroyed,
        /// the selection is reset, Apply, Unlock and the favor text are hidden, and both configs
        /// are reloaded from the saved configuration, discarding any unapplied preview. With
        /// reselectCurrent, None is selected first and any applied item selected later overrides
        /// it, so focus lands on the applied item or on None.
        /// </summary>
        void _SetupItems(UnlockCategory unlockCategory, bool specialGeometry = false, bool reselectCurrent = false)
        {
            if (_selectableElements != null)
            {
                for (int i = 0; i < _selectableElements.Count; i++)
                {
                    _menu.UnregisterSelectable(_selectableElements[i].button);
                    Destroy(_selectableElements[i].gameObject);
                }
            }
            else
            {
                _selectableElements = new List<SelectableElementHelper>();
            }
            _selectedId = 0;
            _selectedItem = null;
            _selectableElements.Clear();

            //show items
            itemButtonPrefab.gameObject.SetActive(true);

            //clear unlock button
            applyButton.gameObject.SetActive(false);
            unlockButton.gameObject.SetActive(false);
            unlockGodInfoTPro.gameObject.SetActive(false);

            var currentFaction = ProgressionManager.CurrentFaction;
            var currentAvatarId = ProgressionManager.CurrentAvatarType;
            CustomizationCategory category = ProgressionManager.GetCustomizationCategory(currentFaction, currentAvatarId, unlockCategory.categoryId);

            _selectedCategoryId = category.CategoryId;
            if(categoryName)
            {
                categoryName.text = category.CategoryName_Locale;
            }

            _specialGeo = specialGeometry;

            // Element ids flagged as new for this avatar; each matching button shows its new-item
            // flag.
            _newItems = ProgressionManager.GetAllUnlockedElements(currentFaction, currentAvatarId, true);
            // Entry 0 is the None button. It skips the provider filter and starts with the
            // unlocked border colour.
            _selectableElements.Add(Instantiate(itemButtonPrefab, itemButtonPrefab.transform.parent, false).GetComponentInChildren<SelectableElementHelper>());
            _selectableElements[0].transform.name = "None_Default";
            if(reselectCurrent)
            {
                _selectableElements[0].button.Select();
            }
            _selectableElements[0].newItemFlag.SetActive(false);
            _selectableElements[0].ElementId = 0;
            _selectableElements[0].CategoryId = category.CategoryId;
            _selectableElements[0].borderImage.color = colorUnlocked;
            // Both configs are separate copies, so editing the preview leaves the saved list
            // unchanged until _ApplyConfigSilent writes it back.
            _currentConfig = new List<int>(ProgressionManager.GetCurrentConfig(currentFaction, currentAvatarId).elementIds);
            _previewConfig = new List<int>(_currentConfig);
            _selectedCategoryItems.Clear();

            int idx = 0;
            // j runs from 1 to Count and reads element j-1, while idx counts only buttons actually
            // created, so the two drift apart whenever an element is skipped. Example: elements
            // [A, B, C] with B skipped give buttons None, A and C at idx 0, 1 and 2.
            for (int j = 1; j < category.elements.Count+1; j++)
            {
                var itemDataEntry = ProgressionManager.GetCustomizationElementData(category.elements[j-1].ElementId);
                if (itemDataEntry == null)
                {
                    continue;
                }

                // Elements flagged to show only when owned are left out entirely while locked.
                if(itemDataEntry.blueprintInfo.displayOnlyWhenOwned && !itemDataEntry.unlocked)
                {
                    continue;
                }

                // Recorded before the provider check, so an element hidden by the context is still
                // cleared from the preview when another item in the category is chosen.
                _selectedCategoryItems.Add(itemDataEntry.element.ElementId);

                if(!InventoryMenu.ShowItemProvider(itemDataEntry.element.itemProvider))
                {
                    continue;
                }

                _selectableElements.Add(Instantiate(itemButtonPrefab, itemButtonPrefab.transform.parent, false).GetComponentInChildren<SelectableElementHelper>());
                idx++;
                //set item icon
                _selectableElements[idx].image.sprite = itemDataEntry.element.icon;
                _selectableElements[idx].gameObject.name = itemDataEntry.element.ElementName_Locale;
                _selectableElements[idx].ElementId = itemDataEntry.element.ElementId;

                UnityEngine.UI.Image bk = _selectableElements[idx].bkImage;
                // Multiplies the background colour by the provider's god colour after ToVector3,
                // normalizing and ToColor with alpha 1.
                bk.color = bk.color * GodColorHelper.GetGodColor(itemDataEntry.element.itemProvider).ToVector3().normalized.ToColor(1f);

                // There are three looks: unlocked; locked but usable as a blueprint with the
                // user's items (locked sprite, blueprint border colour); and locked otherwise.
                // Both locked looks desaturate the icon and set the background to colorLocked,
                // replacing the god tint.
                if(itemDataEntry.unlocked)
                {
                    _selectableElements[idx].borderImage.sprite = spriteUnlockedItem;
                    _selectableElements[idx].borderImage.color = colorUnlocked;
                }
                else if(itemDataEntry.blueprintInfo.CanBeUsed(GameManagers.Inventory.GetUserItems()))
                {
                    _selectableElements[idx].borderImage.sprite = spriteLockedItem;
                    _selectableElements[idx].borderImage.color = colorBlueprint;
                    _selectableElements[idx].image.material = desaturateMaterial;
                    _selectableElements[idx].image.color = colorDesaturate;
                    _selectableElements[idx].bkImage.color = colorLocked;
                }
                else
                {
                    _selectableElements[idx].borderImage.sprite = spriteLockedItem;
                    _selectableElements[idx].borderImage.color = colorLocked;
                    _selectableElements[idx].image.material = desaturateMaterial;
                    _selectableElements[idx].image.color = colorDesaturate;
                    _selectableElements[idx].bkImage.color = colorLocked;
                }

                if (_newItems.Contains(itemDataEntry.element.ElementId))
                {
                    _selectableElements[idx].newItemFlag.gameObject.SetActive(true);
                }
                else
                {
                    _selectableElements[idx].newItemFlag.gameObject.SetActive(false);
                }

                // An element found in the saved configuration is marked applied and becomes
                // _selectedId. If several of this category's elements were saved, the last one
                // listed wins.
                if (_currentConfig.Contains(itemDataEntry.element.ElementId))
                {
                    _selectableElements[idx].applied.SetActive(true);
                    if(reselectCurrent)
                    {
                        _selectableElements[idx].button.Select();
                    }
                    _selectedId = itemDataEntry.element.ElementId;
                }
            }

            // When no element of this category is applied, None is marked applied.
            if(_selectedId == 0)
            {
                _selectableElements[0].applied.SetActive(true);
            }

            // _currentItemId records the applied item of this category. Selecting None compares
            // against it to decide whether Apply is offered.
            _currentItemId = _selectedId;
            // The template is active only while cloning, so the clones start active, and it is
            // hidden again so it never shows in the grid itself.
            itemButtonPrefab.gameObject.SetActive(false);

            // Setup item buttons here
            for (int i = 0; i < _selectableElements.Count; i++)
            {
                // itemHelper is a per-iteration local, so each listener gets its own button's
                // helper; a lambda capturing i would see the loop's final value.
                var button = _selectableElements[i].button;
                var itemHelper = _selectableElements[i];
                button.onClick.AddListener(()=>_OnSelectItem(itemHelper));

                _menu.RegisterSelectable(button);
                
            }

            _RefreshCharacter();

            switch (currentFaction)
            {
                case PlayerFaction.BOSS:
                    CustomizationPedestalBoss.Instance.InitialiseDisplayGeometry(currentAvatarId, _specialGeo);
                    CustomizationPedestalBoss.Instance.Focus();
                    break;
                case PlayerFaction.HERO:
                    CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(currentAvatarId);
                    CustomizationPedestalViking.Instance.Focus();
                    break;
            }
        }

        /// <summary>
        /// Clears the new flag of _selectedId both in ProgressionManager and on its button, shows
        /// _previewConfig on the current faction's pedestal, and sets the name label: the default
        /// tag for None, otherwise the element's localized name. Find finds a button here because
        /// _selectedId only holds ids of buttons in _selectableElements.
        /// </summary>
        void _RefreshCharacter()
        {
            ProgressionManager.SetNewElementStatus(_selectedId, false);
            _selectableElements.Find(i => i.ElementId == _selectedId).newItemFlag.SetActive(false);
            switch (ProgressionManager.CurrentFaction)
            {
                case PlayerFaction.BOSS:
                    var bossAvatar = CustomizationPedestalBoss.Instance;
                    if (bossAvatar != null)
                    {
                        CustomizationPedestalBoss.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, _previewConfig);
                        if (_selectedId == 0)
                        {
                            elementLocalizedName.SetLocalizedId(defaultElementLocTag);
                        }
                        else
                        {
                            var customizationElementData = ProgressionManager.GetCustomizationElementData(_selectedId);
                            if (customizationElementData != null)
                            {
                                elementLocalizedName.SetLocalizedId(customizationElementData.element.LocalizedNameId);
                            }
                        }
                    }
                    break;
                case PlayerFaction.HERO:
                    var viking = CustomizationPedestalViking.Instance;
                    if (viking != null)
                    {
                        CustomizationPedestalViking.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, _previewConfig);
                        if (_selectedId == 0)
                        {
                            elementLocalizedName.SetLocalizedId(defaultElementLocTag);
                        }
                        else
                        {
                            var customizationElementData = ProgressionManager.GetCustomizationElementData(_selectedId);
                            if (customizationElementData != null)
                            {
                                elementLocalizedName.SetLocalizedId(customizationElementData.element.LocalizedNameId);
                            }
                        }
                    }
                    break;
            }
        }

        public void OnUnlockItem()
        {
            //Unlock Item
            if (_selectedItem != null)
            {
                // On a successful purchase the preview, which already holds the selected element,
                // is saved as the current configuration and unlock feedback plays. The grid is
                // then rebuilt with reselectCurrent so the newly applied item gets input focus.
                if (ProgressionManager.BuyCosmeticItem(_selectedItem.ElementId))
                {
                    _ApplyConfigSilent();
                    _PlayFeedback(_selectedItem.ElementId, true);
                    _SetupItems(_categoryMenus[_selectedCategoryIdx].UnlockCategory, _categoryMenus[_selectedCategoryIdx].AlternatePreview, true);
                }
            }
        }

        /// <summary>
        /// Looks up the element and, if found, plays the current faction's pedestal effect tinted
        /// with its provider's god colour: Unlock then Cheer when unlock is true, Apply otherwise.
        /// </summary>
        private void _PlayFeedback(int elementId, bool unlock)
        {
            var element = ProgressionManager.GetCustomizationElementData(elementId);
            if (element != null)
            {
                if(ProgressionManager.CurrentFaction == PlayerFaction.HERO)
                {
                    if (CustomizationPedestalViking.Instance != null)
                    {
                        Color color = GodColorHelper.GetGodColor(element.element.itemProvider);
                        if (unlock)
                        {
                            CustomizationPedestalViking.Instance.Unlock(color);
                            CustomizationPedestalViking.Instance.Cheer();
                        }
                        else
                        {
                            CustomizationPedestalViking.Instance.Apply(color);
                        }
                    }
                }
                else if(ProgressionManager.CurrentFaction == PlayerFaction.BOSS)
                {
                    if (CustomizationPedestalBoss.Instance != null)
                    {
                        Color color = GodColorHelper.GetGodColor(element.element.itemProvider);
                        if (unlock)
                        {
                            CustomizationPedestalBoss.Instance.Unlock(color);
                            CustomizationPedestalBoss.Instance.Cheer();
                        }
                        else
                        {
                            CustomizationPedestalBoss.Instance.Apply(color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the applied mark to the selected button, or clears every mark when nothing is
        /// selected. It saves _previewConfig as the avatar's configuration and rereads it into
        /// _currentConfig, so later Apply checks compare against the stored state. _currentItemId
        /// then follows the selection and Apply is hidden.
        /// </summary>
        private void _ApplyConfigSilent()
        {
            for (int i = 0; i < _selectableElements.Count; i++)
            {
                _selectableElements[i].applied.SetActive(false);
            }
            if (_selectedItem != null)
            {
                _selectedItem.applied.SetActive(true);
            }
            ProgressionManager.SetCurrentAvatarCustomization(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType, _previewConfig);
            _currentConfig = new List<int>(ProgressionManager.GetCurrentConfig(ProgressionManager.CurrentFaction, ProgressionManager.CurrentAvatarType).elementIds);
            _currentItemId = _selectedId;
            applyButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Saves the preview the same way as an unlock but plays the apply effect and does not
        /// rebuild the grid.
        /// </summary>
        public void OnApplyConfig()
        {
            _ApplyConfigSilent();
            _PlayFeedback(_selectedItem.ElementId, false);
        }

        private void _OnCategoryButton(CustomizationCategoryButton btn)
        {
            _SelectCategory(btn.CategoryIndex);
        }

        /// <summary>
        /// Clicking the already selected element does nothing. Otherwise every id of the category
        /// is removed from the preview and the new one is added unless it is None. Example: with
        /// preview [12, 40] and category ids {40, 41}, choosing 41 gives [12, 41] and choosing None
        /// gives [12].
        /// </summary>
        public void _OnSelectItem(SelectableElementHelper itemHelper)
        {
            if (itemHelper.ElementId != _selectedId)
            {
                _previewConfig.RemoveAll(prevItem => _selectedCategoryItems.Contains(prevItem));

                if (_selectedItem != null)
                {
                    _selectedItem.selected.SetActive(false);//deselect old
                }
                if (itemHelper.ElementId != 0)//0 is reserved for "no customization"
                {
                    _previewConfig.Add(itemHelper.ElementId);
                }
                _selectedId = itemHelper.ElementId;
                _selectedItem = itemHelper;
                _selectedItem.selected.SetActive(true);
                // Both action buttons are hidden first; the branches below turn on at most one of
                // them.
                unlockButton.gameObject.SetActive(false);
                applyButton.gameObject.SetActive(false);

                // Only selecting None can set refresh. It offers Apply when a real item is
                // applied.
                bool refresh = false;
                unlockGodInfoTPro.text = "";
                var itemDataEntry = ProgressionManager.GetCustomizationElementData(itemHelper.ElementId);
                if (itemDataEntry != null)
                {
                    string requiredFavorTag = LocalizationManager.Instance.TryGetLocalizedText(reqFavorLocTag);
                    string requiredFavorGodTag = LocalizationManager.Instance.TryGetLocalizedText(reqFavorLocTagGod);
                    if (itemDataEntry.unlocked)
                    {
                        unlockGodInfoTPro.gameObject.SetActive(false);
                        // For an owned element, Apply is offered only when it isn't already in the
                        // saved configuration.
                        applyButton.gameObject.SetActive(!_currentConfig.Contains(itemDataEntry.element.ElementId));
                    }
                    else
                    {
                        if(_showItemBlueprints)
                        {
                            // The cost shown is computed against the user's current items.
                            unlockCost.text = itemDataEntry.blueprintInfo.GetCostQuantity(GameManagers.Inventory.GetUserItems()).ToString();
                            GameManagers.Progression.Gods.GetGodFavorConfig(itemDataEntry.blueprintInfo.provider);
                            // When the blueprint can't be used yet, Unlock stays hidden, its state
                            // is set non-interactable, and the favor requirement is shown: without
                            // the god's name in a context session and with it otherwise.
                            if (!itemDataEntry.blueprintInfo.CanBeUsed(GameManagers.Inventory.GetUserItems()))
                            {
                                unlockGodInfoTPro.gameObject.SetActive(true);
                                _unlockSelectableState.SetInteractable(false);
                                if (InventoryMenu.ContextProviders != null)
                                {
                                    unlockGodInfoTPro.text = string.Format(requiredFavorTag, itemDataEntry.blueprintInfo.GetRequiredLevelText());
                                }
                                else
                                {
                                    unlockGodInfoTPro.text = string.Format(requiredFavorGodTag, itemDataEntry.blueprintInfo.GetRequiredLevelText(), itemDataEntry.blueprintInfo.GetProviderLocalizedName());
                                }
                            }
                            else
                            {
                                unlockGodInfoTPro.gameObject.SetActive(false);
                                unlockButton.gameObject.SetActive(true);
                                // Otherwise Unlock is shown, interactable only when the user's
                                // items cover the cost.
                                _unlockSelectableState.SetInteractable(itemDataEntry.blueprintInfo.CheckCost(GameManagers.Inventory.GetUserItems()));
                            }
                        }
                    }
                }
                if (itemHelper.ElementId == 0)
                {
                    refresh = true;
                }
                if (refresh && _currentItemId != _selectedId)
                {
                    applyButton.gameObject.SetActive(true);
                }
                _RefreshCharacter();
            }
        }
    }
}
