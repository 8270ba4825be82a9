// Part of the Unity stand-in (not Unity API): trigger messages. After each fixed step, a trigger collider and another
// collider whose shapes meet, one of the two on a Rigidbody, send OnTriggerEnter(the other collider) to the scripts of
// both objects (and of their bodies' objects) when they start to meet, and OnTriggerExit when they stop.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Triggers
    {
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static Triggers()
        {
            Engine.Resetting += () => _touching.Clear();
        }

        internal static void Step()
        {
            var live = Physics._colliders.FindAll(c => !c._destroyed && c._live && c._gameObject != null);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = 0; j < live.Count; j++)
                {
                    Collider trigger = live[i], other = live[j];
                    if (i == j || !trigger.isTrigger || (other.isTrigger && j < i)) continue;
                    Rigidbody a = trigger.AttachedBody(), b = other.AttachedBody();
                    if ((a == null && b == null) || a == b) continue;
                    if (_Meet(trigger, other)) now.Add((trigger, other));
                }
            }
            foreach (var pair in now)
                if (!_touching.Contains(pair)) _Send(pair, "OnTriggerEnter");
            foreach (var pair in _touching)
                if (!now.Contains(pair)) _Send(pair, "OnTriggerExit");
            _touching = now;
        }

        /// <summary>Closest points taken in turn on each shape (convex) meet where the shapes overlap.</summary>
        private static bool _Meet(Collider a, Collider b)
        {
            Vector3 p = a.Closest(b.transform.position);
            for (int k = 0; k < 4; k++) p = a.Closest(b.Closest(p));
            return (b.Closest(p) - p).sqrMagnitude <= 1e-6f;
        }

        private static void _Send((Collider, Collider) pair, string message)
        {
            var (trigger, other) = pair;
            _SendTo(trigger, message, other);
            _SendTo(other, message, trigger);
        }

        private static void _SendTo(Collider receiver, string message, Collider other)
        {
            if (receiver._destroyed || receiver._gameObject == null || receiver._gameObject._destroyed) return;
            receiver._gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = receiver.AttachedBody();
            if (body != null && body._gameObject != receiver._gameObject && !body._gameObject._destroyed)
                body._gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
