// Stand-in for the PlayFab SDK's frame hook: delivers the backend's answers from Update, on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

namespace PlayFab
{
    internal class PlayFabCallbackPump : MonoBehaviour
    {
        private static readonly List<Action> _pending = new List<Action>();

        static PlayFabCallbackPump()
        {
            // Answers to calls of an earlier run are dropped with it.
            Host.Booted += () =>
            {
                lock (_pending)
                    _pending.Clear();
            };
        }

        /// <summary>Queues a callback for the pump's next Update; the pump is made on first use and survives scene loads.</summary>
        public static void Post(Action callback)
        {
            lock (_pending)
                _pending.Add(callback);

            if (FindObjectOfType<PlayFabCallbackPump>() == null)
            {
                var host = new GameObject("PlayFabCallbackPump");
                DontDestroyOnLoad(host);
                host.AddComponent<PlayFabCallbackPump>();
            }
        }

        private void Update()
        {
            // Callbacks posted while these run wait for the next frame.
            Action[] due;
            lock (_pending)
            {
                due = _pending.ToArray();
                _pending.Clear();
            }

            foreach (var callback in due)
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
