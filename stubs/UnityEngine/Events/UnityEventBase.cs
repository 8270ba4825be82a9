// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listeners added at run time; those the host adds to a
// prefab's events stand for its persistent calls (Instantiate gives them to the copy, see Cloner).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // A delegate field: Instantiate copies only a prefab's listeners on objects of its own tree.
        private Delegate _calls;

        internal void Add(Delegate call)
        {
            if (call == null) return;
            _calls = Delegate.Combine(_calls, call);
        }

        /// <summary>Removes every registration of that listener.</summary>
        internal void Remove(Delegate call)
        {
            if (call == null) return;
            _calls = Delegate.RemoveAll(_calls, call);
        }

        /// <summary>The listeners as they were when the call began: one added or removed meanwhile counts from the next call.</summary>
        internal Delegate[] Calls() => _calls?.GetInvocationList() ?? Array.Empty<Delegate>();

        public void RemoveAllListeners() => _calls = null;
    }
}
