/*
 * On enable, hands the assigned audio source to PlayScheduled with a random fraction of its clip
 * length.
 */
using UnityEngine;

public class AudioClipHelper : MonoBehaviour {
    public AudioSource sound;

    void OnEnable() {
        if (sound != null) {
            sound.PlayScheduled(UnityEngine.Random.value * sound.clip.length);
        }
    }
}
