/*
 * Presentation side of the damage hazard: maps each RunState to animator triggers, particle
 * effects and looping audio. Each of Paused, Preparing and Playing first resets all three
 * triggers, so a pending trigger from an earlier state cannot fire after the new one. It then
 * stops the effects and sounds of the state before it in the cycle Paused, Preparing, Playing,
 * Paused, and starts its own. None falls through the switch and changes nothing.
 */
using System;
using UnityEngine;

namespace TalviNix
{
    public class DamageOverTimeGeometry : HazardGeometry
    {
        [Header("Animator")]
        public Animator animator;
        public Animator[] extraAnimators;       //sometimes the animations has to be more fine
        public SimpleRotate spinner;            // some hazard have rotating elements

        public string prepareTrigger = "Prepare";
        public string playTrigger = "Play";
        public string stopTrigger = "Stop";

        [Header("FX")]
        public ParticleSystem prepareFx;        // which fx to play before it plays to prepare player
        public ParticleSystem playFx;           // which fx to play while playing
        public ParticleSystem stopFx;           // which fx to play while paused

        [Header("Audio")]
        public AudioSettings[] prepareSounds;   // which sounds to play before it plays to prepare player
        public AudioSettings[] playSounds;      // which sounds to play while playing
        public AudioSettings[] stopSounds;      // which sounds to play while paused

        // rotation optimisation
        private Quaternion _initialRotation;

        #region Methods

        protected override void Awake()
        {
            base.Awake();
            if (spinner)    _initialRotation = spinner.transform.localRotation;
        }

        /// <summary>
        /// Called by DamageOverTimeActor whenever a new state is received; only the effects and
        /// sounds of the preceding state in the cycle are stopped.
        /// </summary>
        public void SetState(DamageOverTimeActor.RunState newState)
        {
            switch (newState)
            {
                case DamageOverTimeActor.RunState.Paused:
                    ResetAnim(prepareTrigger);
                    ResetAnim(stopTrigger);
                    ResetAnim(playTrigger);
                    PlayAnim(stopTrigger);
                    // Stops playFx and looping play sounds, then starts the paused set.
                    PlayFx(playFx, stopFx);
                    PlaySound(playSounds, stopSounds);
                    break;
                case DamageOverTimeActor.RunState.Preparing:
                    ResetAnim(prepareTrigger);
                    ResetAnim(stopTrigger);
                    ResetAnim(playTrigger);
                    PlayAnim(prepareTrigger);
                    PlayFx(stopFx, prepareFx);
                    PlaySound(stopSounds, prepareSounds);
                    break;
                case DamageOverTimeActor.RunState.Playing:
                    ResetAnim(prepareTrigger);
                    ResetAnim(stopTrigger);
                    ResetAnim(playTrigger);
                    PlayAnim(playTrigger);
                    PlayFx(prepareFx, playFx);
                    PlaySound(prepareSounds, playSounds);
                    // Restarts the spin from the same orientation on every play.
                    if (spinner)    spinner.transform.localRotation = _initialRotation;
                    break;
            }
            return;
        }

        private void PlayAnim(string triggerName)
        {
            // An empty trigger name turns that animation step off.
            if (string.IsNullOrEmpty(triggerName))
                return;

            if (animator)   animator.SetTrigger(triggerName);

            // extraAnimators must be a non-null array; empty slots are skipped.
            for (int i = 0; i < extraAnimators.Length; i++)
            {
                if (extraAnimators[i])  extraAnimators[i].SetTrigger(triggerName);
            }
        }

        private void ResetAnim(string triggerName)
        {
            if (string.IsNullOrEmpty(triggerName))
                return;

            if (animator)   animator.ResetTrigger(triggerName);

            for (int i = 0; i < extraAnimators.Length; i++)
            {
                if (extraAnimators[i])  extraAnimators[i].ResetTrigger(triggerName);
            }
        }

        private void PlaySound(AudioSettings[] previousSounds, AudioSettings[] currentSounds)
        {
            foreach (var sound in previousSounds)
            {
                // Only looping sources are stopped; one-shot sounds are left to finish.
                if (sound.audioSource && sound.audioSource.loop)
                    sound.audioSource.Stop();
            }

            foreach (var sound in currentSounds)
            {
                // The source is passed by ref, so the clip list's Play can replace the source held
                // in this entry.
                if (sound.sounds && sound.audioSource)
                    sound.sounds.Play(ref sound.audioSource, false);
            }
        }

        private void PlayFx(ParticleSystem previousFx, ParticleSystem currentFx)
        {
            if (previousFx) previousFx.Stop();
            if (currentFx)  currentFx.Play();
        }

        #endregion

        /// <summary>
        /// Pairs an audio source with the clip list played through it.
        /// </summary>
        [Serializable]
        public class AudioSettings
        {
            public AudioSource audioSource;
            public TalviNix.AudioClipList sounds;
        }
    }
}
