// Host-facing (not Unity API at run time; Unity's editor has the same calls in UnityEditor.Events.UnityEventTools): adds a
// persistent listener to an event of a prefab, as the inspector does, so that copies of the prefab call their own copy of
// the target.
using System;
using UnityEngine.Events;

namespace UnityEngine.Hosting
{
    public static class UnityEventTools
    {
        /// <summary>The listener must be a public method of a UnityEngine.Object taking no argument.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
            => unityEvent.AddPersistent(_Call(call.Target, call.Method.Name, false, 0));

        /// <summary>A listener taking no argument on an event of any kind (e.g. a slider's value change).</summary>
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
            => unityEvent.AddPersistent(_Call(call.Target, call.Method.Name, false, 0));

        /// <summary>The listener must be a public method of a UnityEngine.Object taking an int, called with that argument.</summary>
        public static void AddIntPersistentListener(UnityEvent unityEvent, UnityAction<int> call, int argument)
            => unityEvent.AddPersistent(_Call(call.Target, call.Method.Name, true, argument));

        /// <summary>The listener must be a public method of a UnityEngine.Object taking a bool, called with that argument.</summary>
        public static void AddBoolPersistentListener(UnityEvent unityEvent, UnityAction<bool> call, bool argument)
        {
            PersistentCall persistent = _Call(call.Target, call.Method.Name, true, 0);
            persistent.isBoolArgument = true;
            persistent.boolArgument = argument;
            unityEvent.AddPersistent(persistent);
        }

        private static PersistentCall _Call(object target, string method, bool hasArgument, int argument)
        {
            if (!(target is Object o)) throw new ArgumentException("A persistent listener's target is a UnityEngine.Object.");
            return new PersistentCall { target = o, methodName = method, hasArgument = hasArgument, intArgument = argument };
        }
    }
}
