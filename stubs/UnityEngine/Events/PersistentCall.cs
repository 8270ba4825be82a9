// Stand-in for the persistent listener Unity serializes inside a UnityEvent (a target object, the name of its public
// method and an optional int or bool argument, as the inspector sets them): Instantiate copies it with the event, the target
// pointing at the copy when it is part of the copied tree.
using System;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public int intArgument;
        public bool isBoolArgument;
        public bool boolArgument;

        /// <summary>Calls the method on the target; nothing if the target was destroyed.</summary>
        internal void Invoke()
        {
            if (target == null) return;
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null,
                hasArgument ? new[] { isBoolArgument ? typeof(bool) : typeof(int) } : Type.EmptyTypes, null);
            // The listener's own exception reaches the caller, as Unity's call does (not wrapped by reflection).
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null,
                hasArgument ? new object[] { isBoolArgument ? boolArgument : intArgument } : null, null);
        }
    }
}
