/*
 * Asset listing which clip SoundManager plays for each UI event. SoundManager receives it through
 * a scene's SceneSounds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "UISoundsConfig", menuName = "TalviNix/Config/Sound/UI Sounds")]
    public class UISoundsConfiguration : ScriptableObject
    {
        /// <summary>
        /// Hidden from the default inspector but still serialized. PlayUIEvent uses the first
        /// matching entry.
        /// </summary>
        [HideInInspector]
        public List<SoundManager.UIEventData> data = new List<SoundManager.UIEventData>();
    }
}
