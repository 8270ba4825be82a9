/*
 * Holds references for one news panel row. Interact forwards to onInteract when a handler is set,
 * so whoever fills the row decides what a click does.
 */
using TalviNix.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class NewsPanel_Entry : MonoBehaviour
    {
        [Header("References")]
        public TMP_Text textContent;
        public TMP_Text completionText;
        public Image backgroundImage;

        [Space]
        public GameObject detailsPrompt;
        public GameObject checkmark;
        public GameObject prizeObject;

        [Space]
        public TMP_Text prizeText;
        public Image prizeImage;

        [Space]
        public TweenAnimator tweenAnim;

        public System.Action onInteract;

        public void Interact()
        {
            onInteract?.Invoke();
        }
    }
}
