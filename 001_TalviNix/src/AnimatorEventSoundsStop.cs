/*
 * Runs a configurable stop action on audio sources when named animator events arrive. Awake builds
 * a table that maps each event name to one combined delegate of every matching list entry.
 * OnEnable and OnDisable add and remove the handler on the required AnimatorEventReceiver.
 * OnAnimatorEvent looks up the incoming name and runs its delegate.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace TalviNix
{
    [RequireComponent(typeof(AnimatorEventReceiver))]
    public class AnimatorEventSoundsStop : MonoBehaviour
    {
        public enum StopBehaviour { STOP, RESTART, DISABLE, DESTROY };

        [Serializable]
        public struct SoundStopEvent
        {
            public string animEvent;
            public AudioSource source;
            public StopBehaviour stopBehaviour;

            /// <summary>
            /// DESTROY removes only the AudioSource component, not its GameObject. When source is
            /// null, no behaviour does anything.
            /// </summary>
            public void PlayBehaviour()
            {
                if (source != null)
                {
                    switch (stopBehaviour)
                    {
                        case StopBehaviour.STOP:
                            source.Stop();
                            break;

                        case StopBehaviour.RESTART:
                            source.Stop();
                            source.Play();
                            break;

                        case StopBehaviour.DISABLE:
                            source.enabled = false;
                            break;
                        case StopBehaviour.DESTROY:
                            Destroy(source);
                            break;
                    }
                }
            }
        }
        public List<SoundStopEvent> stopEvents;
        private Dictionary<string, Action> _stopTable;

        AnimatorEventReceiver _receiver;
        /// <summary>
        /// The receiver is fetched on first access and then cached; RequireComponent keeps one on
        /// this object.
        /// </summary>
        protected AnimatorEventReceiver Receiver
        {
            get
            {
                if (_receiver == null)
                {
                    _receiver = GetComponent<AnimatorEventReceiver>();
                }
                return _receiver;
            }
        }

        void Awake()
        {
            _stopTable = new Dictionary<string, Action>();
            // The list is walked backwards, so entries that share an event name are combined in
            // reverse order: with entries A then B for the same name, the delegate runs B before
            // A. A delegate made from a struct's method holds a boxed copy, so editing stopEvents
            // after Awake does not change the table.
            for (int eventIt = stopEvents.Count - 1; eventIt >= 0; --eventIt)
            {
                if (!_stopTable.ContainsKey(stopEvents[eventIt].animEvent))
                {
                    _stopTable.Add(stopEvents[eventIt].animEvent, stopEvents[eventIt].PlayBehaviour);
                }
                else
                {
                    _stopTable[stopEvents[eventIt].animEvent] += stopEvents[eventIt].PlayBehaviour;
                }
            }
        }

        void OnEnable()
        {
            if (Receiver)
            {
                // This is paired with the removal in OnDisable, so each enable adds the handler
                // once and each disable takes it away.
                Receiver.OnAnimatorEvent += OnAnimatorEvent;
            }
        }

        void OnDisable()
        {
            if (Receiver)
            {
                Receiver.OnAnimatorEvent -= OnAnimatorEvent;
            }
        }

        protected void OnAnimatorEvent(string name)
        {
            if (stopEvents == null)
                return;

            Action action;
            if (_stopTable.TryGetValue(name, out action))
            {
                if (action != null)
                {
                    action();
                }
            }
        }
    }
}
