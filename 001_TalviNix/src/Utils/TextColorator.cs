/*
 * Implements IColorable for a UI Text: setting the colour tints the text if one is assigned and
 * always stores the value, which the getter returns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Utils
{
    public class TextColorator : MonoBehaviour, IColorable
    {
        [Header("References")]
        public Text text;

        private Color _color;

        public Color ColorableColor {
            get { return _color; }
            set 
            {
                if(text)
                {
                    text.color = value;
                }
                _color = value; 
            }
        }
    }
}
