// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listeners added at run time, and the persistent ones a prefab's
// author wires in the editor (UnityEditor.Events.UnityEventTools), which Instantiate copies onto the copy's objects.
using System;
using System.Collections.Generic;
using System.Reflection;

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

        /// <summary>A serialized call: a public method of an object, with no argument or with a fixed one.</summary>
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasArgument;
            public object argument;
        }

        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Object target, string methodName, bool hasArgument, object argument)
        {
            _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = hasArgument, argument = argument });
        }

        /// <summary>Calls the persistent listeners whose object still exists, as Invoke does before the run-time ones.</summary>
        internal void InvokePersistent()
        {
            foreach (PersistentCall call in _persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                Type[] types = call.hasArgument ? new[] { call.argument.GetType() } : Type.EmptyTypes;
                MethodInfo method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Public | BindingFlags.Instance, null, types, null);
                try
                {
                    method.Invoke(call.target, call.hasArgument ? new[] { call.argument } : null);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
