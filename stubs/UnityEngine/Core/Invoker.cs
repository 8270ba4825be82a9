// Part of the Unity stand-in (not Unity API): MonoBehaviour.Invoke and InvokeRepeating on the scaled clock.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Invoker
    {
        private sealed class Item
        {
            public MonoBehaviour Owner;
            public string Name;
            public MethodInfo Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        private static readonly List<Item> _items = new List<Item>();

        public static void Reset() => _items.Clear();

        public static void Cancel(MonoBehaviour owner, string methodName)
        {
            foreach (Item i in _items)
                if (ReferenceEquals(i.Owner, owner) && (methodName == null || i.Name == methodName)) i.Cancelled = true;
            _items.RemoveAll(i => i.Cancelled);
        }

        public static void Run()
        {
            float now = Time.time;
            foreach (Item i in _items.ToArray())
            {
                if (i.Cancelled) continue;
                if (i.Owner == null) { i.Cancelled = true; continue; }
                if (i.Due > now) continue;
                if (i.Repeat > 0f) i.Due += i.Repeat;
                else i.Cancelled = true;
                Messages.Call(i.Owner, i.Method);
            }
            _items.RemoveAll(i => i.Cancelled);
        }
    }
}
