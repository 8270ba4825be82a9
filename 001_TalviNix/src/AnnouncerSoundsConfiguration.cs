/*
 * Asset created from the asset menu that holds a list of SoundManager announcer event entries,
 * hidden from the default inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AnnouncerSoundsConfig", menuName = "TalviNix/Config/Sound/Announcer Sounds")]
    public class AnnouncerSoundsConfiguration : ScriptableObject
    {
        [HideInInspector]
        public List<SoundManager.AnnouncerEventData> data = new List<SoundManager.AnnouncerEventData>();
    }
}
