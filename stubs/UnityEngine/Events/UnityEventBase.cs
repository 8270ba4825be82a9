// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listeners added at run time (no persistent ones).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // A delegate field: Instantiate copies no delegate, as Unity copies no run-time listener.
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
