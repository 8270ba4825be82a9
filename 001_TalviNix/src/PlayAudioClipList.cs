/*
 * Plays the assigned clip list through an audio source on wake, on enable, or when PlaySounds is
 * called.
 */
using UnityEngine;



namespace TalviNix

{
    public class PlayAudioClipList : MonoBehaviour

    {

        [Header("Sounds")]

        public AudioSource source;

        public AudioClipList sounds;



        [Header("Settings")]

        public bool playOnAwake = true;

        /// <summary>
        /// Awake and OnEnable both run on first activation, so setting both flags plays the sounds
        /// twice.
        /// </summary>
        public bool playOnEnable;

        public bool playOneShot;



        void Awake()

        {

            if (playOnAwake)

            {

                PlaySounds();

            }

        }



        void OnEnable()

        {

            if (playOnEnable)

            {

                PlaySounds();

            }

        }



        public void PlaySounds ()

        {

            // Unassigned or destroyed references test false here, so nothing plays.
            if (source && sounds)

            {

                sounds.Play(ref source, playOneShot);

            }
        }

    }

}
