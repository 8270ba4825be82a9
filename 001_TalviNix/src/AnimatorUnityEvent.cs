/*
 * Fires UnityEvents chosen by animator event name. Awake copies the inspector array into a
 * dictionary keyed by event name. OnEnable subscribes to the AnimatorEventReceiver on the same
 * object. Each received name that matches a key invokes that entry's UnityEvent, and unmatched
 * names are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TalviNix;

/// <summary>
/// Receive an AnimatorEventReceiver's events and fires UnityEvents on the matching string value
/// </summary>
[RequireComponent(typeof(AnimatorEventReceiver))]
public class AnimatorUnityEvent : MonoBehaviour
{
    public AnimUnityEvent[] events;
    private Dictionary<string, AnimUnityEvent> _eventsMap = new Dictionary<string, AnimUnityEvent>();
    private AnimatorEventReceiver _receiver;

    void Awake()
    {
        // Dictionary.Add throws on a repeated key, so each animatorEvent name must appear only
        // once in the array.
        for (var i = events.Length - 1; i >= 0; i--)
        {
            _eventsMap.Add(events[i].animatorEvent, events[i]);
        }
    }

    void OnEnable()
    {
        // The receiver is looked up once and cached, so later re-enables reuse it.
        if (_receiver == null)
            _receiver = GetComponent<AnimatorEventReceiver>();

        if (_receiver)
            _receiver.OnAnimatorEvent += OnAnimatorEvent;
    }

    void OnDisable()
    {
        // Unsubscribing here keeps a disable and re-enable cycle from registering the handler
        // twice.
        if (_receiver)
            _receiver.OnAnimatorEvent -= OnAnimatorEvent;
    }

    protected void OnAnimatorEvent(string name)
    {
        if (_eventsMap.TryGetValue(name, out var animEv))
        {
            animEv.onAnimatorEvent.Invoke();
        }
    }

    [Serializable]
    public struct AnimUnityEvent
    {
        public string animatorEvent;
        public UnityEvent onAnimatorEvent;
    }
}
