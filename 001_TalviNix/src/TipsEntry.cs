/*
 * Displays one tip row. Setup fills its localized text and optional sprite, plays its open
 * animation when the object is already active, and remembers the background color. SetCheckmark
 * then swaps between the checkmark color and that remembered color.
 */
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class TipsEntry : MonoBehaviour
    {
        [Header("References")]
        public LocalizedText localizedText;
        public Image image;
        public TweenAnimator openAnimator;
        [Space]
        public GameObject checkmark;
        public Color checkmarkBgColor = Color.green;
        public Image backgroundImage;
        [Space]
        public GameObject prompt;
        
        Color _initialBgColor;
        
        public void Setup(string text, Sprite image = null)
        {  
            if (localizedText)
            {
                localizedText.SetLocalizedId(text);
            }
            
            if (this.image)
            {
                this.image.sprite = image;
            }

            // The animator plays only if the entry is already active in the hierarchy; TipsPanel
            // activates each entry before calling Setup, so the animation runs there.
            if (gameObject.activeInHierarchy && openAnimator) 
            {
                openAnimator.Play();
            }

            // Captured here so SetCheckmark(false) can restore it.
            _initialBgColor = backgroundImage.color;
            checkmark.SetActive(false);
        }

        public void SetCheckmark(bool enable)
        {
            checkmark.SetActive(enable); 

            if(enable)
                backgroundImage.color = checkmarkBgColor;
            else
                backgroundImage.color = _initialBgColor;
        }

        public void SetPrompt(bool enable)
        {
            prompt.SetActive(enable);
        }
    }
}
