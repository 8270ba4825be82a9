using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    /// <summary>
    /// One way to set the text of an object whichever text component it carries, TextMeshPro or
    /// the plain UI text.
    /// </summary>
    public class TextWrapper
    {
        private TMP_Text _tmpText;
        private Text _uiText;

        /// <summary>
        /// Wraps the object's text component; an object with none gives a wrapper that ignores
        /// what it is told.
        /// </summary>
        public static TextWrapper Create(GameObject obj)
        {
            return new TextWrapper
            {
                _tmpText = obj.GetComponent<TMP_Text>(),
                _uiText = obj.GetComponent<Text>()
            };
        }

        public void SetText(string text)
        {
            if (_tmpText != null)
            {
                _tmpText.text = text;
            }
            else if (_uiText != null)
            {
                _uiText.text = text;
            }
        }
    }
}
