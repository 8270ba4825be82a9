/*
 * Plays named sound cues on one audio source. Start groups the serialized events into lists by
 * name, and TriggerEvent runs every event under a name in array order, starting, stopping or
 * one-shot playing its clip.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class SoundEvent {
    public string name;
    public SoundEvents.EventType type;
    public AudioClip clip;
    public bool loop;
}

public class SoundEvents : MonoBehaviour {

    public enum EventType {
        Start,
        Stop,
        PlayOnce
    }

    public AudioSource audioSource;
    public SoundEvent[] events;

    Dictionary<string, List<SoundEvent>> _eventMap;

    /// <summary>
    /// TriggerEvent reads the map, so Start must have built it first.
    /// </summary>
    void Start() {
        _eventMap = new Dictionary<string, List<SoundEvent>>();

        for (int i = 0; i < events.Length; i++) {
            List<SoundEvent> list;

            if (!_eventMap.TryGetValue(events[i].name, out list)) {
                list = new List<SoundEvent>();
                // Events that share a name go into one list, so one trigger can fire several
                // events.
                _eventMap.Add(events[i].name, list);
            }

            list.Add(events[i]);
        }
    }

    public void TriggerEvent(string name) {
        List<SoundEvent> events;
        
        if (_eventMap.TryGetValue(name, out events)) {

            foreach (SoundEvent theEvent in events) {
                switch (theEvent.type) {
                    case EventType.Start:
                        // Replaces the source's clip and loop setting and restarts playback, which
                        // cuts off whatever was playing.
                        audioSource.clip = theEvent.clip;
                        audioSource.loop = theEvent.loop;
                        audioSource.Play();
                        break;
                    // Stops the source whichever event started it.
                    case EventType.Stop:
                        audioSource.Stop();
                        break;
                    case EventType.PlayOnce:
                        // Plays over the current sound without changing the source's clip.
                        audioSource.PlayOneShot(theEvent.clip);
                        break;
                }
            }
        }
    }
}
