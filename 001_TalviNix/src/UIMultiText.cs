/*
 * Writes the same string into every Text in textComponents, so several labels show matching text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class UIMultiText : MonoBehaviour
    {
        public Text[] textComponents;
        public void SetText(string text)
        {
            for (int i = 0; i < textComponents.Length; i++)
            {
                textComponents[i].text = text;
            }
        }
    }
}
