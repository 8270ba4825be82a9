// The host's handle on the Unity stand-in (not Unity API): boot, frames, scenes, resources and bundles to serve.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine.Hosting
{
    public static class Host
    {
        /// <summary>Simulated seconds per frame (before Time.timeScale).</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>Whether Debug.Log lines are written to standard output.</summary>
        public static bool LogToConsole { get; set; } = true;

        /// <summary>Application.Quit was called; the frame it was called in has ended.</summary>
        public static bool QuitRequested => Engine._quitRequested;
        public static int ExitCode => Engine._exitCode;

        /// <summary>Raised by Boot after the engine is reset: other stand-ins clear their own state here.</summary>
        public static event Action Booted;

        /// <summary>Resets every engine state (objects, clock, scenes, registrations); persistentDataPath is a new folder unless given.</summary>
        public static void Boot(string persistentDataPath = null, int randomSeed = 0)
        {
            persistentDataPath ??= Path.Combine(Path.GetTempPath(), "talvinix-run-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Engine.Reset();
            Application.Reset(persistentDataPath);
            Random.InitState(randomSeed);
            FrameDeltaTime = 1f / 60f;
            _KeepThreadExceptions();
            Booted?.Invoke();
        }

        private static bool _threadExceptionsKept;

        /// <summary>As in Unity, an exception that escapes a thread the game started is logged and ends only that
        /// thread, not the program (once per process; the booting thread's own exceptions are left alone).</summary>
        private static void _KeepThreadExceptions()
        {
            if (_threadExceptionsKept) return;
            _threadExceptionsKept = true;
            int bootThread = Environment.CurrentManagedThreadId;
            try
            {
                ExceptionHandling.SetUnhandledExceptionHandler(e =>
                {
                    if (Environment.CurrentManagedThreadId == bootThread) return false;
                    Debug.LogException(e);
                    return true;
                });
            }
            catch (InvalidOperationException)
            {
                // The process already has a handler.
            }
        }

        public static void Frame() => Engine.Frame(FrameDeltaTime);

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !Engine._quitDone; i++) Frame();
        }

        /// <summary>Runs frames until that many simulated (unscaled) seconds have passed.</summary>
        public static void RunSeconds(float simulatedSeconds)
        {
            float end = Time._unscaledTime + simulatedSeconds - 1e-5f;
            while (Time._unscaledTime < end && !Engine._quitDone) Frame();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (Engine._quitDone) return false;
                Frame();
            }
            return condition();
        }

        /// <summary>A scene the game can load by name: the action creates its objects (they belong to it).</summary>
        public static void RegisterScene(string name, Action build) => Scenes.Register(name, build);

        /// <summary>Builds a registered (or empty) scene now, as if the game had loaded it.</summary>
        public static Scene LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Scenes.LoadNow(name, mode).Handle;

        /// <summary>A bundle that AssetBundle.LoadFromFile (by file name) or LoadFromMemory (see AssetBundleBytes) opens.</summary>
        public static void RegisterAssetBundle(string name, params Object[] assets) => AssetBundle._registered[name] = assets ?? new Object[0];

        /// <summary>A manifest naming bundles and their direct dependencies.</summary>
        public static AssetBundleManifest MakeAssetBundleManifest(IDictionary<string, string[]> dependencies)
        {
            var m = new AssetBundleManifest();
            foreach (var kv in dependencies) m._dependencies[kv.Key] = kv.Value ?? new string[0];
            return m;
        }

        /// <summary>Keeps a root object as an asset (a prefab): no messages, in no scene, not found, survives scene loads.
        /// Make it an asset before adding its components.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            if (go._transform._parent != null) throw new ArgumentException("Only a root object can be an asset.");
            Engine.MakeAsset(go);
            return go;
        }

        /// <summary>A new asset object (prefab) with that name.</summary>
        public static GameObject NewAsset(string name) => MakeAsset(new GameObject(name));

        /// <summary>A data asset as Unity loads one, in two steps: made with no messages (its fields are then
        /// deserialized into it), then loaded: Awake and OnEnable run.</summary>
        public static ScriptableObject MakeDataAsset(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        public static void LoadDataAsset(ScriptableObject asset) => Engine.RegisterScriptableObject(asset);
    }
}
