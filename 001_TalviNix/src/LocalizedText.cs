/*
 * _FindText fetches the TMP and legacy Text components on first need and caches them, and all text
 * goes through _Write, so an object with both components shows the same text in each. Localize
 * turns the id into text, formats it with any stored args, writes it, swaps in fallback fonts and
 * raises OnLocalizeText. SetText and SetColor write straight to the components and leave
 * _localized alone.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    /// <summary>
    /// Shows the localized text of localizedStringID on the Text or TMP text of its object, at
    /// Start or whenever the id is set. OnLocalizeText is raised after each localization.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        public string localizedStringID;
        public bool useFallbackFont;

        public Action OnLocalizeText;

        /// <summary>
        /// Set at the end of a full Localize, and also when no text component exists, so Start
        /// won't try again in either case.
        /// </summary>
        protected bool _localized;

        private string[] _formatArgs;
        private TMP_Text _tmpText;
        private Text _text;

        public bool IsLocalized { get { return _localized; } }

        /// <summary>
        /// Returns only the TMP component, so it is null when the object has just a legacy Text.
        /// </summary>
        public TMP_Text Text
        {
            get
            {
                _FindText();
                return _tmpText;
            }
        }

        private void Start()
        {
            // Skips the work when Localize already ran before Start.
            if (!_localized && !string.IsNullOrEmpty(localizedStringID))
            {
                Localize();
            }
        }

        public virtual void Localize()
        {
            _FindText();
            if (_tmpText == null && _text == null)
            {
                Debug.LogError("[LOCALIZED TEXT] [" + name + "] no Text component attached!");
                _localized = true;
                return;
            }

            if (string.IsNullOrEmpty(localizedStringID))
            {
                _Write(string.Empty);
                return;
            }

            // Without a LocalizationManager, the id itself is shown.
            string text = LocalizationManager.Instance != null ? LocalizationManager.Instance.TryGetLocalizedText(localizedStringID) : localizedStringID;
            // With args ["3"] and the text "{0} players joined", this gives "3 players joined". A
            // {n} placeholder beyond the args makes string.Format throw a FormatException, which
            // leaves _localized unset.
            if (_formatArgs != null && _formatArgs.Length > 0)
            {
                text = string.Format(text, _formatArgs);
            }
            _Write(text);

            if (useFallbackFont && LocalizationManager.Instance != null)
            {
                if (_tmpText != null && LocalizationManager.Instance.FallbackTMProFont != null)
                {
                    _tmpText.font = LocalizationManager.Instance.FallbackTMProFont;
                }
                if (_text != null && LocalizationManager.Instance.FallbackFont != null)
                {
                    _text.font = LocalizationManager.Instance.FallbackFont;
                }
            }

            // Listeners run before _localized is set, so on a first localization IsLocalized still
            // reads false inside them.
            if (OnLocalizeText != null)
            {
                OnLocalizeText();
            }

            _localized = true;
        }

        /// <summary>
        /// Clears the args so the previous id's args are not applied to this one, then localizes at
        /// once, whether or not Start has run.
        /// </summary>
        public void SetLocalizedId(string id)
        {
            localizedStringID = id;
            _formatArgs = null;
            Localize();
        }

        /// <summary>
        /// The localized text is used as a format string for args, e.g. "{0} joined".
        /// </summary>
        public void SetLocalizedIdFormat(string id, params string[] args)
        {
            localizedStringID = id;
            _formatArgs = args;
            Localize();
        }

        /// <summary>
        /// Shows the text as given, not as an id.
        /// </summary>
        public void SetText(string text)
        {
            // Leaves the id and _localized unchanged, so if Start has not yet run and an id is
            // set, Start replaces this text with the localized one.
            _FindText();
            _Write(text);
        }

        public virtual void SetColor(Color color)
        {
            _FindText();
            if (_tmpText != null)
            {
                _tmpText.color = color;
            }
            if (_text != null)
            {
                _text.color = color;
            }
        }

        private void _FindText()
        {
            if (_tmpText == null)
            {
                _tmpText = GetComponent<TMP_Text>();
            }
            if (_text == null)
            {
                _text = GetComponent<Text>();
            }
        }

        /// <summary>
        /// Writes to both components when both exist, and does nothing when there is neither.
        /// </summary>
        private void _Write(string text)
        {
            if (_tmpText != null)
            {
                _tmpText.text = text;
            }
            if (_text != null)
            {
                _text.text = text;
            }
        }
    }
}
