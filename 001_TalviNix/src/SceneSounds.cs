/*
 * Scene-level holder of the music source, announcer and UI sound configs and master mixer, handed
 * to SoundManager once on Start.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace TalviNix
{
    public class SceneSounds : MonoBehaviour
    {
        public AudioSource musicSource;
        
        public AnnouncerSoundsConfiguration announcerSounds;
        public UISoundsConfiguration        uiSounds;

        public AudioMixer masterMixer;

        void Start()
        {
            SoundManager.LoadSceneSounds(this);
        }
    }
}
