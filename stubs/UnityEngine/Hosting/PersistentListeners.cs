// The host's handle on persistent listeners (not Unity API): a scene or prefab's event wired to a method of one of its objects, as the editor saves it.
using UnityEngine.Events;

namespace UnityEngine.Hosting
{
    public static class PersistentListeners
    {
        /// <summary>Wires the event to the call's method on its target (a scene or prefab object), kept through Instantiate.</summary>
        public static void Add(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent((Object)call.Target, call.Method.Name);

        public static void Add<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistent((Object)call.Target, call.Method.Name);
    }
}
