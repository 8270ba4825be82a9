/*
 * Fills a panel with one button per element of a customization category, plus a default button
 * first, and links every button to the faction's pedestal. _configElementIds starts as a copy of
 * the saved configuration. Selecting a button, by pointer or by navigation, swaps the previously
 * selected element id for the new one and previews the resulting list on the pedestal. Clicking a
 * button saves that list and hides the panel. On deactivation the pedestal is re-initialised for
 * the avatar type and unfocused. Setup must run before any selection, since it creates the button
 * and id lists that the other methods use.
 */
using TalviNix.Game;
using TalviNix.UI;
using TalviNix.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix.Progression
{
    public class CustomizationSelectionPanel : SimpleMenu<CustomizationSelectionPanel>
    {
        [Header("Prefabs")]
        public GameObject buttonPrefab;

        [Header("Parameters")]
        public string defaultElementLocTag = "progress_element_default";

        [Header("References")]
        public Text elementName;
        public Text categoryName;

        public GameObject mainPanel;

        /// <summary>
        /// Element id currently previewed; 0 stands for the default button.
        /// </summary>
        private int _selectedId = 0;
        private List<int> _configElementIds;
        private PlayerFaction _pFact;
        private int _avType;

        private List<SelectableElementHelper> _selectableElements;
        /// <summary>
        /// Element ids from ProgressionManager that decide which buttons show the new-item flag.
        /// </summary>
        private List<int> _newItems;

        /// <summary>
        /// Passed on only to the boss pedestal.
        /// </summary>
        private bool _specialGeo = false;

        public void Setup(PlayerFaction playerFaction, int avatarType, UnlockCategory unlockCategory, bool specialGeoetry = false)
        {
            if (categoryName)
            {
                categoryName.text = ProgressionManager.GetCustomizationCategory(playerFaction, avatarType, unlockCategory.categoryId).CategoryName_Locale;
            }

            _specialGeo = specialGeoetry;
            _selectableElements = new List<SelectableElementHelper>();
            _pFact = playerFaction;
            _avType = avatarType;

            _newItems = ProgressionManager.GetAllUnlockedElements(playerFaction, avatarType, true);

            // Set the default button
            _selectableElements.Add(Instantiate(buttonPrefab, buttonPrefab.transform.parent, false).GetComponentInChildren<SelectableElementHelper>());
            _selectableElements[0].transform.parent.name = "None_Default";
            // Selected first; a later button whose element is in the saved config takes the
            // selection over.
            _selectableElements[0].button.Select();
            _selectableElements[0].newItemFlag.SetActive(false);

            _configElementIds = new List<int>(ProgressionManager.GetCurrentConfig(playerFaction, avatarType).elementIds);

            // Category 0, or a category without element ids, gets only the default button.
            if (unlockCategory.categoryId != 0 && unlockCategory.elementIds != null)
            {
                // i runs from 1 to Count and reads i - 1; the new button's index b comes from the
                // list length, so skipped elements leave no gaps.
                for (int i = 1; i < unlockCategory.elementIds.Count + 1; ++i)
                {
                    var elementData = ProgressionManager.GetCustomizationElementData(unlockCategory.elementIds[i - 1]);

                    // A missing element is skipped without adding a button.
                    if (elementData != null)
                    {
                        _selectableElements.Add(Instantiate(buttonPrefab, buttonPrefab.transform.parent, false).GetComponentInChildren<SelectableElementHelper>());
                        int b = _selectableElements.Count - 1;
                        _selectableElements[b].image.sprite = elementData.element.icon;

                        var bkImage = _selectableElements[b].bkImage;
                        // The background is multiplied by the provider's god color after that
                        // color is normalized as a vector and given alpha 1.
                        bkImage.color = bkImage.color * GodColorHelper.GetGodColor(elementData.element.itemProvider).ToVector3().normalized.ToColor(1f);

                        _selectableElements[b].name = elementData.element.ElementName_Locale;
                        _selectableElements[b].ElementId = elementData.element.ElementId;
                        _selectableElements[b].CategoryId = elementData.category.CategoryId;

                        if(_newItems.Contains(_selectableElements[b].ElementId))
                        {
                            _selectableElements[b].newItemFlag.gameObject.SetActive(true);
                        }
                        else
                        {
                            _selectableElements[b].newItemFlag.gameObject.SetActive(false);
                        }

                        // When several saved elements belong to this category, the last one takes
                        // the selection and _selectedId.
                        if ( _configElementIds.Contains(elementData.element.ElementId))
                        {
                            _selectableElements[b].button.Select();
                            _selectedId = elementData.element.ElementId;
                        }
                    }
                }
            }

            // The template is hidden only after all clones exist, so the clones keep their active
            // state.
            buttonPrefab.gameObject.SetActive(false);

            for(int i = 0; i < _selectableElements.Count; ++i)
            {
                Button butt = _selectableElements[i].button;
                // idx is a fresh local on each pass, so every lambda keeps its own id; index 0
                // always maps to 0.
                int idx = ( i == 0 ? 0 : _selectableElements[i].ElementId);

                // The clicked id is not used: OnEnterSubmenu saves whatever list is being
                // previewed.
                butt.onClick.AddListener(() => OnEnterSubmenu(idx));

                EventTrigger et = butt.gameObject.GetComponent<EventTrigger>();

                if (et == null)
                {
                    et = butt.gameObject.AddComponent<EventTrigger>();
                }

                EventTrigger.Entry entry = new EventTrigger.Entry();
                // Select fires when navigation or the pointer moves focus to this button, so moving
                // through buttons previews them.
                entry.eventID = EventTriggerType.Select;

                entry.callback.AddListener((data) => { OnPreviewSubmenu(idx); });

                et.triggers.Add(entry);
            } 

            // The first preview uses the saved config and the selection found above.
            RefreshSelection();

            if( playerFaction == PlayerFaction.BOSS )
            {
                CustomizationPedestalBoss.Instance.InitialiseDisplayGeometry(_avType, _specialGeo);
                CustomizationPedestalBoss.Instance.Focus();
            }
            else if(playerFaction == PlayerFaction.HERO )
            {
                CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(_avType);
                CustomizationPedestalViking.Instance.Focus();
            }
        }

        public void Exit()
        {
            Hide();
        }

        /// <summary>
        /// Hands the pedestal back to InitialiseDisplayGeometry for the avatar type, whose saved
        /// config changes only when a button click ran SaveConfig, and then releases focus.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (_pFact == PlayerFaction.BOSS)
            {
                CustomizationPedestalBoss.Instance.InitialiseDisplayGeometry(_avType, _specialGeo);
                CustomizationPedestalBoss.Instance.UnFocus();
            }
            else if(_pFact == PlayerFaction.HERO)
            {
                CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(_avType);
                CustomizationPedestalViking.Instance.UnFocus();
            }
        }

        /// <summary>
        /// The int maps onto PlayerFaction; boss and hero each set their own travel location before
        /// activating the campaign state, and any other value only hides the main panel.
        /// </summary>
        public void GoToProgression(int playerFaction)
        {
            mainPanel.SetActive(false);

            switch ((PlayerFaction)playerFaction)
            {
                case PlayerFaction.BOSS:
                    {
                        ProgressionManager.SetCurrentLocation(TravelDestinations.JOTUNHEIM);
                        GameState<GameStateCampaign>.Activate();
                        break;
                    }
                case PlayerFaction.HERO:
                    {
                        ProgressionManager.SetCurrentLocation(TravelDestinations.VALHALLA);
                        GameState<GameStateCampaign>.Activate();
                        break;
                    }
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
        }

        /// <summary>
        /// Saves the previewed list and then hides the panel; the id is ignored.
        /// </summary>
        public void OnEnterSubmenu(int id)
        {
            SaveConfig();

            Hide();
        }

        /// <summary>
        /// Swaps the old selection for the new one. Example: config [4, 7] with 7 selected and 9
        /// previewed becomes [4, 9]. Remove drops only the first match and does nothing if the id
        /// is absent, so previewing the default adds 0 to the list.
        /// </summary>
        public void OnPreviewSubmenu(int id)
        {
            _configElementIds.Remove(_selectedId);
            _configElementIds.Add(id);

            _selectedId = id;

            RefreshSelection();
        }

        public override void AutoSelect(bool state)
        {
            if(state)
            {
                if (_selectableElements != null)
                {
                    // Clearing the selection first makes the following Select a real change, and
                    // that button's Select trigger then previews it again.
                    EventSystem.current.SetSelectedGameObject(null);

                    SelectableElementHelper button = _selectableElements.Find(i => i.ElementId == _selectedId);

                    // Falls back to the default button when no button carries the selected id.
                    if (button == null)
                    {
                        _selectableElements[0].button.Select();
                    }
                    else
                    {
                        button.button.Select();
                    }
                }
            }
        }

        public void RefreshSelection()
        {
            // The selected element stops counting as new, both in ProgressionManager and on its
            // button.
            ProgressionManager.SetNewElementStatus(_selectedId, false);

            _selectableElements.Find(i => i.ElementId == _selectedId).newItemFlag.SetActive(false);

            // Each branch previews the current list on the faction's pedestal and then labels it:
            // id 0 shows the localized default tag, and other ids show their element name when
            // element data exists.
            if (_pFact == PlayerFaction.BOSS && CustomizationPedestalBoss.Instance != null)
            {
                CustomizationPedestalBoss.Instance.PreviewDisplayGeometry(_avType, _configElementIds);

                if (_selectedId == 0)
                {
                    elementName.text = LocalizationManager.Instance.TryGetLocalizedText(defaultElementLocTag);
                }
                else
                {
                    if (elementName != null)
                    {
                        var elementData = ProgressionManager.GetCustomizationElementData(_selectedId);

                        if (elementData != null)
                        {
                            elementName.text = elementData.element.ElementName_Locale;
                        }
                    }
                }
            }
            else if (_pFact == PlayerFaction.HERO && CustomizationPedestalViking.Instance != null)
            {
                CustomizationPedestalViking.Instance.PreviewDisplayGeometry(_avType, _configElementIds);

                if (_selectedId == 0)
                {
                    elementName.text = LocalizationManager.Instance.TryGetLocalizedText(defaultElementLocTag);
                }
                else
                {
                    if (elementName != null)
                    {
                        var elementData = ProgressionManager.GetCustomizationElementData(_selectedId);

                        if (elementData != null)
                        {
                            elementName.text = elementData.element.ElementName_Locale;
                        }
                    }
                }
            }
        }

        private void SaveConfig()
        {
            ProgressionManager.SetCurrentAvatarCustomization(_pFact, _avType, _configElementIds);
        }
    }
}
