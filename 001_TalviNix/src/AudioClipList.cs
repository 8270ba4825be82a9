/*
 * Asset that plays a randomly picked clip from its list through a caller's AudioSource, after
 * optionally overwriting that source's volume, pitch and loop flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(menuName = "TalviNix/Config/Sound/Audio Clip List")]
    public class AudioClipList : ScriptableObject
    {
        public List<AudioClip> clips;

        public float volume = 1.0f;
        public float volumeVariation = 0.2f;

        public float pitch = 1.0f;
        public float pitchVariation = 0.2f;
    
        public bool overrideLoop;
        public bool loop;
        public bool overrideVolume;
        public bool overridePitch;

        public void Play(ref AudioSource audioSource, bool oneShot = false)
        {
            // Returns without touching the source when there is no clip to play or no source to
            // play it on.
            if (clips == null || clips.Count == 0 || audioSource == null)
            {
                return;
            }

            if (overrideVolume)
            {
                // The value is jittered around the base: with volume 1.0 and variation 0.2 the
                // result lies between 0.8 and 1.2.
                audioSource.volume = volume + UnityEngine.Random.Range(-volumeVariation, volumeVariation);
            }

            if (overridePitch)
            {
                audioSource.pitch = pitch + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            }

            if (overrideLoop)
            {
                audioSource.loop = loop;
            }
            
            // The int overload of Random.Range excludes its upper bound, so any index from 0 to
            // Count-1 can be chosen.
            AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Count)];
            
            // One-shot playback layers over whatever is already playing and leaves the source's
            // clip as it was; the other branch stops the current clip and replaces it.
            if (oneShot)
            {
                audioSource.PlayOneShot(clip);
            }
            else
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }

                audioSource.clip = clip;
                audioSource.Play();
            }
        }

        public bool Contains(AudioClip clip)
        {
            return clips.Contains(clip);
        }
    }
}
