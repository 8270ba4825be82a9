/*
 * On Awake, swaps a TextMeshPro text's font for the localization manager's fallback TMP font. If
 * no text is assigned, it uses a TMP_Text on the same object. Nothing changes without a manager, a
 * text or a font.
 */
using TalviNix;
using UnityEngine;
using TMPro;

public class TMP_LocalizedFontHelper : MonoBehaviour
{
    [SerializeField]
    TMP_Text _text;

    void Awake()
    {
        if (LocalizationManager.Instance == null) return;

        if (_text == null)
        {
            _text = GetComponent<TMP_Text>();
        }

        if (_text != null)
        {
            var localizedFont = LocalizationManager.Instance.FallbackTMProFont;
            if (localizedFont != null)
            {
                _text.font = localizedFont;
            }
        }
    }
}
