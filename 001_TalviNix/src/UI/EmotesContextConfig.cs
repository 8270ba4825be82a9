/*
 * Editor-creatable asset that pairs one context tag string with an array of emote entries.
 */
using UnityEngine;

namespace TalviNix.UI
{
    [CreateAssetMenu(fileName = "EmotesContextConfig", menuName = "TalviNix/Config/Game/EmotesContextConfig")]
    public class EmotesContextConfig : ScriptableObject
    {
        public string emotesContextTag;
        public EmoteData[] emotes;
    }
}
