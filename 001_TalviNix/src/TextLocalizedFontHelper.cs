/*
 * On Awake, swaps a legacy UI Text's font for the localization manager's fallback font. If no text
 * is assigned, it uses a Text on the same object. Nothing changes without a manager, a text or a
 * font.
 */
using TalviNix;
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizedFontHelper : MonoBehaviour
{
    [SerializeField]
    Text _text;

    void Awake()
    {
        if (LocalizationManager.Instance == null) return;

        if (_text == null)
        {
            _text = GetComponent<Text>();
        }

        if (_text != null)
        {
            var localizedFont = LocalizationManager.Instance.FallbackFont;
            if (localizedFont != null)
            {
                _text.font = localizedFont;
            }
        }
    }
}
