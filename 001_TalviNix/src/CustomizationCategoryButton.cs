/*
 * Drives one category button in a customization menu. Setup shows the category's name and icon,
 * looks up the matching unlock category for the given faction and avatar type, and sets the
 * new-item flag. CheckForNewElements can be run again later to refresh that flag, and a click
 * hands the button to OnSubmit subscribers.
 */
using System;
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;
using TalviNix;

public class CustomizationCategoryButton : MonoBehaviour {
    // Fields
    [Header("References")]
    public Text       displayName;
    public Button     button;
    public GameObject newItemFlag;
    public Image      icon;
    public GameObject active;

    public Action<CustomizationCategoryButton> OnSubmit;
    private Button                             _btn;
    private PlayerFaction _playerFaction;
    private int           _avatarType;
    private UnlockCategory _unlockCategory;

    public int CategoryId => _unlockCategory.categoryId;
    public int CategoryIndex { get; set; }
    public UnlockCategory UnlockCategory => _unlockCategory;
    public bool AlternatePreview => _cusCat.alternatePreview;
    private System.Collections.Generic.List<int> _newElements;
    private CustomizationCategory                _cusCat;

    // Methods
    public void Setup( PlayerFaction playerFaction, int avatarType, CustomizationCategory customizationCategory ) {
        displayName.text = customizationCategory.CategoryName_Locale;
        _cusCat = customizationCategory;
        _playerFaction = playerFaction;
        _avatarType = avatarType;
        button.interactable = true;
        // Stored so that CheckForNewElements, which reads the faction, avatar type and this
        // category's element ids, can be called again after Setup.
        _unlockCategory = ProgressionManager.GetUnlockCategory(playerFaction, avatarType, customizationCategory.CategoryId);
        
        icon.sprite = customizationCategory.icon;
        
        // Check for new blessings
        CheckForNewElements();
    }

    public void MarkActive( bool value ) {
        active.SetActive(value);
    }

    public void CheckForNewElements() {
        // Check for new blessings
        _newElements                       = ProgressionManager.GetAllUnlockedElements(_playerFaction, _avatarType, true);
        if ( _newElements != null ) {
            for ( int i = 0; i < _newElements.Count; i++ ) {
                if ( _unlockCategory.elementIds.Contains(_newElements[i]) ) {
                    newItemFlag.gameObject.SetActive(true);
                    return;
                }
            }
        }

        // No new elements in this category
        newItemFlag.gameObject.SetActive(false);
    }

    public void OnClick() {
        OnSubmit?.Invoke(this);
    }
}
