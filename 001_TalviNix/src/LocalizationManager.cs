using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Gives the text of a localization id from the loaded table; an id with no text is given back as
    /// it is. Also holds the fallback fonts and the names made-up players are given.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        public static LocalizationManager Instance { get; private set; }

        /// <summary>
        /// One entry a line: the id, a tab, then the text ("\n" for a line break).
        /// </summary>
        public TextAsset texts;
        public string[] usernames;

        [Header("Fonts")]
        public Font fallbackFont;
        public TMP_FontAsset fallbackTMProFont;

        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public Font FallbackFont { get { return fallbackFont; } }
        public TMP_FontAsset FallbackTMProFont { get { return fallbackTMProFont; } }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            _LoadTexts();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public string TryGetLocalizedText(string id)
        {
            string text;
            if (id != null && _texts.TryGetValue(id, out text))
            {
                return text;
            }
            return id;
        }

        /// <summary>
        /// Empty when no names are set.
        /// </summary>
        public string GetRandomUsername()
        {
            if (usernames == null || usernames.Length == 0)
            {
                return string.Empty;
            }
            return usernames[Random.Range(0, usernames.Length)];
        }

        private void _LoadTexts()
        {
            _texts.Clear();
            if (texts == null)
            {
                return;
            }

            foreach (string line in texts.text.Split('\n'))
            {
                int tab = line.IndexOf('\t');
                if (tab <= 0)
                {
                    continue;
                }
                _texts[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }
    }
}
