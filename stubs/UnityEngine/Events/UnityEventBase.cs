// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listeners added at run time, and the persistent ones a scene or prefab holds (a target object and its method's name; a copy made by Instantiate calls the copied target).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // A delegate field: Instantiate copies no delegate, as Unity copies no run-time listener.
        private Delegate _calls;

        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        // Copied by Instantiate as Unity copies serialized data: a target inside the copied tree becomes its copy.
        private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        internal void Add(Delegate call)
        {
            if (call == null) return;
            _calls = Delegate.Combine(_calls, call);
        }

        internal void AddPersistent(Object target, string methodName)
            => _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        /// <summary>Removes every registration of that listener.</summary>
        internal void Remove(Delegate call)
        {
            if (call == null) return;
            _calls = Delegate.RemoveAll(_calls, call);
        }

        /// <summary>
        /// The persistent listeners whose target lives, then the run-time ones, as they were when the call began: one
        /// added or removed meanwhile counts from the next call.
        /// </summary>
        internal Delegate[] Calls()
        {
            if (_persistentCalls.Count == 0) return _calls?.GetInvocationList() ?? Array.Empty<Delegate>();
            var calls = new List<Delegate>();
            Type delegateType = GetType().GetMethod("AddListener").GetParameters()[0].ParameterType;
            foreach (PersistentCall call in _persistentCalls)
                if (call.target != null) calls.Add(Delegate.CreateDelegate(delegateType, call.target, call.methodName));
            if (_calls != null) calls.AddRange(_calls.GetInvocationList());
            return calls.ToArray();
        }

        public void RemoveAllListeners() => _calls = null;
    }
}
