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

        public static int sceneCount => Scenes.LoadedCount;
        public static int sceneCountInBuildSettings => Scenes.BuildCount;

        public static Scene GetActiveScene() => Scenes.Active?.Handle ?? default;
        public static bool SetActiveScene(Scene scene) => Scenes.SetActive(scene.Data);
        public static Scene GetSceneAt(int index) => Scenes.LoadedAt(index)?.Handle ?? default;
        public static Scene GetSceneByName(string name) => Scenes.FindLoaded(name)?.Handle ?? default;
        public static Scene GetSceneByPath(string scenePath) => Scenes.FindLoaded(scenePath)?.Handle ?? default;
        public static Scene GetSceneByBuildIndex(int buildIndex) => Scenes.FindLoaded(Scenes.NameOfIndex(buildIndex))?.Handle ?? default;

        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Scenes.Queue(sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Scenes.Queue(Scenes.NameOfIndex(sceneBuildIndex), mode, null);
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            Scenes.Queue(sceneName, parameters.loadSceneMode, null);
            return default;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Scenes.Queue(sceneName, mode, op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(Scenes.NameOfIndex(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(Scenes.NameOfIndex(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Scenes.Unload(Scenes.FindLoaded(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Scenes.Unload(Scenes.FindLoaded(Scenes.NameOfIndex(sceneBuildIndex)));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Scenes.Unload(scene.Data);
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => Scenes.Unload(scene.Data);
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(sceneName);
        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;
        [Obsolete] public static bool UnloadScene(Scene scene) => UnloadSceneAsync(scene) != null;

        public static Scene CreateScene(string sceneName) => Scenes.Create(sceneName).Handle;
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.Data == null) return;
            if (go._transform._parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            go._scene = scene.Data;
        }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject go in sourceScene.GetRootGameObjects()) go._scene = destinationScene.Data;
            Scenes.Unload(sourceScene.Data);
        }
    }
}
