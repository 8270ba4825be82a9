/*
 * Holds the emote selector's dialog slots and input settings. Activate clears the Filled flag on
 * every dialog and reads neither of its arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TalviNix.UI
{
    public class EmotesSelector : MonoBehaviour
    {
        [System.Serializable]
        public class EmoteDialog
        {
            public EmoteDialogDirection dialogDirection;
            public Image                emoteIcon;
            public LocalizedText        emoteText;

            public bool Filled { get; set; }
        }

        [Header("References")]
        public List<EmoteDialog> emoteDialogs;

        [Header("Properties")]
        public string veritcalAxis;
        public string horizontalAxis;
        public string submitAxis;

        public float centralDeadzone = 0.7f;

        private int _segments = 4;
        public void Activate(EmotesContextConfig context, Player inputPlayer)
        {
            for (int i = 0; i < emoteDialogs.Count; ++i)
                emoteDialogs[i].Filled = false;
        }
    }
}
