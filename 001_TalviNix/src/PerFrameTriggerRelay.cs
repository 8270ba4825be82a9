using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Relays ongoing collisions once a frame: however many physics steps report a collider as
    /// touching, OnCollisionStayCallback gets its latest collision once in the frame's Update.
    /// </summary>
    public class PerFrameTriggerRelay : MonoBehaviour
    {
        public event Action<Collision> OnCollisionStayCallback;

        private Dictionary<Collider, Collision> _staying = new Dictionary<Collider, Collision>();
        private List<Collision> _relayed = new List<Collision>();

        private void OnCollisionStay(Collision collision)
        {
            _staying[collision.collider] = collision;
        }

        private void Update()
        {
            if (_staying.Count == 0)
            {
                return;
            }

            // Listeners may touch the collider set while being called, so they get a copy.
            _relayed.Clear();
            _relayed.AddRange(_staying.Values);
            _staying.Clear();

            for (int i = 0; i < _relayed.Count; i++)
            {
                OnCollisionStayCallback?.Invoke(_relayed[i]);
            }
        }

        private void OnDisable()
        {
            _staying.Clear();
        }
    }
}
