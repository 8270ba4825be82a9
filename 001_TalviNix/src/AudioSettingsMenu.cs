/*
 * Keeps four UI sliders in step with the sound, music, voice and combat volume values in
 * PlatformManager.Instance.GameSettings. Start registers each slider's listener and then loads the
 * stored value into the slider. Each handler writes the slider's value back into the matching
 * setting. Any slider left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix.UI;

namespace TalviNix
{
    public class AudioSettingsMenu : SimpleMenu<AudioSettingsMenu>
    {
        public Slider volumeSlider;
        public Slider musicSlider;
        public Slider voiceSlider;
        public Slider combatSlider;
        /// <summary>
        /// The listener is attached before the value is loaded, so loading can raise onValueChanged
        /// and write the same value straight back. Without a PlatformManager instance the sliders
        /// keep their scene values.
        /// </summary>
        void Start()
        {
            if (volumeSlider)
            {
                volumeSlider.onValueChanged.AddListener(OnMastervolumeChanged);

                if (PlatformManager.Instance)
                {
                    volumeSlider.value = PlatformManager.Instance.GameSettings.soundVolume.Value;
                }
            }

            if (musicSlider)
            {
                musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);

                if (PlatformManager.Instance)
                {
                    musicSlider.value = PlatformManager.Instance.GameSettings.musicVolume.Value;
                }
            }

            if (voiceSlider)
            {
                voiceSlider.onValueChanged.AddListener(OnAnnouncerVolumeChanged);

                if (PlatformManager.Instance)
                {
                    voiceSlider.value = PlatformManager.Instance.GameSettings.voiceVolume.Value;
                }
            }

            if (combatSlider)
            {
                combatSlider.onValueChanged.AddListener(OnFxVolumeChanged);

                if (PlatformManager.Instance)
                {
                    combatSlider.value = PlatformManager.Instance.GameSettings.combatVolume.Value;
                }
            }
        }

        //SLIDERS EVENTS

        public void OnMastervolumeChanged(float value)
        {
            // Each handler reads the slider's own value, not the event argument; the two are equal
            // when the slider raised the event. Changes made with no PlatformManager instance are
            // not stored.
            if (PlatformManager.Instance)
            {
                PlatformManager.Instance.GameSettings.soundVolume.Value = volumeSlider.value;
            }
        }

        public void OnMusicVolumeChanged(float value)
        {
            if (PlatformManager.Instance)
            {
                PlatformManager.Instance.GameSettings.musicVolume.Value = musicSlider.value;
            }
        }

        public void OnAnnouncerVolumeChanged(float value)
        {
            if (PlatformManager.Instance)
            {
                PlatformManager.Instance.GameSettings.voiceVolume.Value = voiceSlider.value;
            }
        }

        public void OnFxVolumeChanged(float value)
        {
            if (PlatformManager.Instance)
            {
                PlatformManager.Instance.GameSettings.combatVolume.Value = combatSlider.value;
            }
        }
    }
}
