// Part of the Unity stand-in (not Unity API): the loaded scenes, the scenes the host registered, and the load queue.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal static class Scenes
    {
        private sealed class Request
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Op;
            public SceneData Unload;
            public int Frame;
        }

        private static readonly List<string> _buildNames = new List<string>();
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<Request> _queue = new List<Request>();
        private static SceneData _building;

        public static SceneData Active { get; private set; }
        public static SceneData DontDestroy { get; private set; }

        public static void Reset()
        {
            SceneData.Reset();
            _buildNames.Clear();
            _builders.Clear();
            _loaded.Clear();
            _queue.Clear();
            _building = null;
            DontDestroy = new SceneData("DontDestroyOnLoad") { IsLoaded = true };
            Active = new SceneData("Untitled") { IsLoaded = true };
            _loaded.Add(Active);
        }

        public static void Register(string name, Action build)
        {
            if (!_builders.ContainsKey(name)) _buildNames.Add(name);
            _builders[name] = build;
        }

        /// <summary>The scene an object created now belongs to: the one being built, else the active one.</summary>
        public static SceneData ForNewObjects => _building ?? Active;

        public static SceneData[] Loaded => _loaded.ToArray();

        public static SceneData FindLoaded(string name)
        {
            if (name == null) return null;
            foreach (SceneData s in _loaded)
            {
                if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals("Assets/Scenes/" + s.Name + ".unity", name, StringComparison.OrdinalIgnoreCase))
                    return s;
            }
            return null;
        }

        public static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (name == null)
            {
                Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            _queue.Add(new Request { Name = name, Mode = mode, Op = op, Frame = Time.frameCount });
        }

        public static AsyncOperation Unload(SceneData scene)
        {
            if (scene == null || !scene.IsLoaded || !_loaded.Contains(scene)) return null;
            if (_loaded.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + scene.Name + ", is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            _queue.Add(new Request { Unload = scene, Op = op, Frame = Time.frameCount });
            return op;
        }

        /// <summary>At the start of a frame: unloads, and loads in order; a load held by allowSceneActivation holds the loads after it.</summary>
        public static void ProcessQueue()
        {
            bool loadsHeld = false;
            foreach (Request r in _queue.ToArray())
            {
                if (r.Frame >= Time.frameCount) continue;
                if (r.Unload != null)
                {
                    _queue.Remove(r);
                    UnloadNow(r.Unload);
                    Messages.Safe(r.Op.Complete);
                    continue;
                }
                if (loadsHeld) continue;
                if (r.Op != null)
                {
                    // Progress goes straight to 0.9 on the first frame the request is processed;
                    // in Unity it rises over the load.
                    if (r.Op._progress < 0.9f) r.Op._progress = 0.9f;
                    if (!r.Op.allowSceneActivation) { loadsHeld = true; continue; }
                }
                _queue.Remove(r);
                LoadNow(r.Name, r.Mode);
                if (r.Op != null) Messages.Safe(r.Op.Complete);
            }
        }

        private static void UnloadNow(SceneData scene)
        {
            if (!_loaded.Contains(scene)) return;
            Engine.DestroySceneObjects(scene);
            scene.IsLoaded = false;
            _loaded.Remove(scene);
            if (Active == scene)
            {
                Active = _loaded.Count > 0 ? _loaded[0] : null;
                if (Active != null) SceneManager.RaiseActiveChanged(scene.Handle, Active.Handle);
            }
            SceneManager.RaiseUnloaded(scene.Handle);
        }

        /// <summary>Builds a scene now (the host's registered action creates its objects); Awake/OnEnable run once it is built.</summary>
        public static SceneData LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in _loaded.ToArray())
                {
                    Engine.DestroySceneObjects(s);
                    s.IsLoaded = false;
                    _loaded.Remove(s);
                    SceneManager.RaiseUnloaded(s.Handle);
                }
            }
            // A name with no registered builder still loads, as an empty scene under the requested
            // name; Unity refuses scenes that are not in the build.
            _builders.TryGetValue(name, out Action build);
            int index = -1;
            for (int i = 0; i < _buildNames.Count; i++)
                if (string.Equals(_buildNames[i], name, StringComparison.OrdinalIgnoreCase)) index = i;
            var data = new SceneData(index >= 0 ? _buildNames[index] : name);
            _loaded.Add(data);
            SceneData oldActive = mode == LoadSceneMode.Single ? null : Active;
            if (mode == LoadSceneMode.Single || Active == null) Active = data;

            SceneData outer = _building;
            _building = data;
            Engine.BeginDefer();
            try
            {
                build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _building = outer;
                data.IsLoaded = true;
                Engine.EndDefer();
            }
            if (Active == data && oldActive != data) SceneManager.RaiseActiveChanged(oldActive?.Handle ?? default, data.Handle);
            SceneManager.RaiseLoaded(data.Handle, mode);
            return data;
        }
    }
}
