/*
 * Displays one reward as a card whose name, category and icon stay hidden until Reveal is called.
 * Either Setup overload resets the card to hidden and fills the texts and icon, from customization
 * data looked up by id or from a dispatched item. Reveal then shows them, plays the animation and
 * sound, and notifies OnReveal listeners.
 */
using TalviNix.Inventory;
using TalviNix.Progression;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BlessingElement : MonoBehaviour {
    /// <summary>
    /// Receives this card after its texts and icon are shown.
    /// </summary>
    public Action<BlessingElement> OnReveal;

    // Fields
    [Header("References")]
    public Text    nameText;
    public Text    nameTextShadow;
    public Text    categoryText;
    public Text    categoryTextShadow;
    public Image   icon;
    public Animator anim;
    public AudioSource sound;

    // Properties
    public bool                    Revealed { get; protected set; }
    public CustomizationElement    Element  { get; protected set; }

    // Methods
    private void Awake() {
        nameText.enabled = false;
        categoryText.enabled = false;
        icon.enabled = false;
    }

    public void Setup( int elementId ) {
        Revealed             = false;
        nameText.enabled = false;
        categoryText.enabled = false;
        icon.enabled = false;

        var cusData = ProgressionManager.GetCustomizationElementData(elementId);
        // When no data exists for the id, the previous texts, icon and Element remain, still
        // hidden.
        if ( cusData != null ) {
            Element                  = cusData.element;
            categoryText.text        = cusData.category.CategoryName_Locale;
            categoryTextShadow.text  = categoryText.text;
            nameText.text            = Element.ElementName_Locale;
            nameTextShadow.text      = nameText.text;
            icon.sprite              = Element.icon;
        } 
    }
    
    public void Setup( DispatchItem item ){
        Revealed             = false;
        nameText.enabled = false;
        categoryText.enabled = false;
        icon.enabled = false;
        
        categoryText.text        = item.info.category.localizedName;
        categoryTextShadow.text  = item.info.category.localizedName;
        nameText.text            = item.info.localizedName;
        nameTextShadow.text      = item.info.localizedName;
        icon.sprite              = item.info.icon;
    }

    public void Reveal() {
        // Repeated calls do nothing until the next Setup clears Revealed, so the trigger, sound
        // and event fire once per reward.
        if ( Revealed ) {
            return;
        }

        anim.SetTrigger("Reveal");
        Revealed             = true;
        nameText.enabled = true;
        categoryText.enabled = true;
        icon.enabled = true;
        sound.Play();

        OnReveal?.Invoke(this);
    }
}
