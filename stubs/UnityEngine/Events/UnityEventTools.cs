// Stand-in for Unity's editor class UnityEditor.Events.UnityEventTools: the persistent listeners a prefab's author wires in
// the editor (an object's public method, with no argument or a fixed int), kept by the event and copied by Instantiate.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
            => unityEvent.AddPersistent(_Target(call), call.Method.Name, false, null);

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
            => unityEvent.AddPersistent(_Target(call), call.Method.Name, true, argument);

        private static Object _Target(System.Delegate call)
            => call.Target as Object ?? throw new System.ArgumentException("A persistent listener's target must be a UnityEngine.Object.");
    }
}
