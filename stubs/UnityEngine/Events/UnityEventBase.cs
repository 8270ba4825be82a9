// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the persistent listeners (serialized, see PersistentCall) and
// the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // A delegate field: Instantiate copies no delegate, as Unity copies no run-time listener.
        private Delegate _calls;

        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        internal void AddPersistent(PersistentCall call) => _persistentCalls.Add(call);

        /// <summary>The persistent listeners, called before the run-time ones as Unity calls them.</summary>
        internal void InvokePersistent()
        {
            foreach (PersistentCall call in _persistentCalls.ToArray()) call.Invoke();
        }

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
