// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: scenes the host registered are built when loaded; others load empty.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ResetEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
        internal static void RaiseLoaded(Scene s, LoadSceneMode mode) => Raise(sceneLoaded, h => h(s, mode));
        internal static void RaiseUnloaded(Scene s) => Raise(sceneUnloaded, h => h(s));
        internal static void RaiseActiveChanged(Scene a, Scene b) => Raise(activeSceneChanged, h => h(a, b));

        private static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList()) Messages.Safe(() => call((T)d));
        }

        public static Scene GetActiveScene() => Scenes.Active?.Handle ?? default;
        public static Scene GetSceneByName(string name) => Scenes.FindLoaded(name)?.Handle ?? default;

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Returns an operation even for a null name, whose request is refused and never
            // queued; Unity returns null when a scene cannot be loaded.
            var op = new AsyncOperation();
            Scenes.Queue(sceneName, mode, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Scenes.Unload(Scenes.FindLoaded(sceneName));
    }
}
