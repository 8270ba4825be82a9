// Part of the Unity stand-in (not Unity API): the object registry, the message rules and the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Component> _natives = new List<Component>();
        private static readonly List<ScriptableObject> _scriptableObjects = new List<ScriptableObject>();
        private static readonly List<(Object obj, float due)> _destroyQueue = new List<(Object, float)>();
        private static readonly List<(AsyncOperation op, int frame)> _pendingOps = new List<(AsyncOperation, int)>();
        private static readonly List<Component> _deferred = new List<Component>();
        private static readonly Dictionary<Type, bool> _nativeHooks = new Dictionary<Type, bool>();
        private static int _deferDepth;
        internal static bool _quitRequested;
        internal static bool _quitDone;
        internal static int _exitCode;

        /// <summary>Other parts of the stand-in clear their own state here.</summary>
        internal static event Action Resetting;

        public static void Reset()
        {
            // A run that did not quit (a test's) is closed first as Unity closes: its objects get their quit and destroy messages.
            if (!_quitDone && _gameObjects.Count > 0) RunQuit();
            // Objects of the previous run count as destroyed, so statics that still hold them read as null.
            foreach (var go in _gameObjects) { go._destroyed = true; foreach (var c in go.GetComponents<Component>()) c._destroyed = true; }
            foreach (var so in _scriptableObjects) so._destroyed = true;
            _gameObjects.Clear();
            _behaviours.Clear();
            _natives.Clear();
            _scriptableObjects.Clear();
            _destroyQueue.Clear();
            _pendingOps.Clear();
            _deferred.Clear();
            _deferDepth = 0;
            _quitRequested = false;
            _quitDone = false;
            _exitCode = 0;
            Coroutines.Reset();
            Invoker.Reset();
            Time.Reset();
            LayerMask.ResetNames();
            Resources._assets.Clear();
            AssetBundle._registered.Clear();
            AssetBundle._loaded.Clear();
            SceneManager.ResetEvents();
            Scenes.Reset();
            Resetting?.Invoke();
        }

        internal static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        // ---- Registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            go._scene = Scenes.ForNewObjects;
            _gameObjects.Add(go);
        }

        internal static GameObject RootOf(GameObject go) => go._transform.root._gameObject;

        /// <summary>Live: not destroyed, active in the hierarchy, and in a scene (not an asset).</summary>
        internal static bool InPlay(GameObject go)
            => go != null && !go._destroyed && go.activeInHierarchy && !RootOf(go)._isAsset;

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < _gameObjects.Count; i++)
            {
                GameObject go = _gameObjects[i];
                if (!go._destroyed && !RootOf(go)._isAsset) yield return go;
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int i = 0;
            GameObject self = t._gameObject;
            foreach (GameObject go in LiveGameObjects())
            {
                if (go._transform._parent != null || go._scene != self._scene) continue;
                if (go == self) return i;
                i++;
            }
            return 0;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) _behaviours.Add(mb);
            else if (HasNativeHooks(c.GetType())) _natives.Add(c);
        }

        private static bool HasNativeHooks(Type t)
        {
            if (_nativeHooks.TryGetValue(t, out bool has)) return has;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            MethodInfo u = t.GetMethod(nameof(Component.NativeUpdate), f, null, Type.EmptyTypes, null);
            MethodInfo fu = t.GetMethod(nameof(Component.NativeFixedUpdate), f, null, Type.EmptyTypes, null);
            has = (u != null && u.DeclaringType != typeof(Component)) || (fu != null && fu.DeclaringType != typeof(Component));
            _nativeHooks[t] = has;
            return has;
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            _scriptableObjects.Add(so);
            Messages.Set m = Messages.For(so.GetType());
            Messages.Call(so, m.Awake);
            if (!so._destroyed) Messages.Call(so, m.OnEnable);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in LiveGameObjects().ToList())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (GameObject go in LiveGameObjects().ToList())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go._components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in _scriptableObjects.ToArray())
                    if (!so._destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }

        private static List<T> ToList<T>(this IEnumerable<T> items) => new List<T>(items);

        // ---- Components and messages ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type");
                return null;
            }
            if (type == typeof(Transform)) return go._transform;
            if (type == typeof(RectTransform)) return MakeRectTransform(go);
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "': it is abstract.");
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogError("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && go.GetComponent(needed) == null && !needed.IsAbstract) AddComponent(go, needed);
                }
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            Attach(go, c);
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c._gameObject = go;
            go._components.Add(c);
            Register(c);
            Refresh(c);
        }

        private static RectTransform MakeRectTransform(GameObject go)
        {
            if (go._transform is RectTransform existing) return existing;
            Transform old = go._transform;
            var rt = new RectTransform { _gameObject = go };
            rt._localPosition = old._localPosition;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children.AddRange(old._children);
            foreach (Transform child in rt._children) child._parent = rt;
            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            go._components[0] = rt;
            go._transform = rt;
            return rt;
        }

        /// <summary>Brings a component's messages in line with its state: Awake once live, OnEnable/OnDisable as it goes.</summary>
        internal static void Refresh(Component c)
        {
            if (c._destroyed || c._gameObject == null) return;
            bool inPlay = InPlay(c._gameObject);
            if (!inPlay)
            {
                if (c._live) { c._live = false; CallDisable(c); }
                return;
            }
            if (!c._awoken)
            {
                if (_deferDepth > 0)
                {
                    if (!_deferred.Contains(c)) _deferred.Add(c);
                    return;
                }
                c._awoken = true;
                if (c is MonoBehaviour mb) Messages.Call(mb, Messages.For(mb.GetType()).Awake);
                else Messages.Safe(c.NativeAwake);
                if (c._destroyed || !InPlay(c._gameObject)) return;
            }
            bool shouldLive = c.IsEnabledForEngine;
            if (shouldLive && !c._live) { c._live = true; CallEnable(c); }
            else if (!shouldLive && c._live) { c._live = false; CallDisable(c); }
        }

        private static void CallEnable(Component c)
        {
            if (c is MonoBehaviour mb) Messages.Call(mb, Messages.For(mb.GetType()).OnEnable);
            else Messages.Safe(c.NativeOnEnable);
        }

        private static void CallDisable(Component c)
        {
            if (c is MonoBehaviour mb) Messages.Call(mb, Messages.For(mb.GetType()).OnDisable);
            else Messages.Safe(c.NativeOnDisable);
        }

        internal static void BeginDefer() => _deferDepth++;

        internal static void EndDefer()
        {
            if (--_deferDepth > 0) return;
            while (_deferred.Count > 0)
            {
                Component[] batch = _deferred.ToArray();
                _deferred.Clear();
                foreach (Component c in batch) Refresh(c);
            }
        }

        /// <summary>The components of an object and its children that are active by themselves, in hierarchy order.</summary>
        private static List<Component> Subtree(GameObject go, bool activeOnly)
        {
            var list = new List<Component>();
            Collect(go, activeOnly, list, true);
            return list;
        }

        private static void Collect(GameObject go, bool activeOnly, List<Component> list, bool top)
        {
            if (activeOnly && !top && !go._activeSelf) return;
            list.AddRange(go._components);
            foreach (Transform child in go._transform._children.ToArray()) Collect(child._gameObject, activeOnly, list, false);
        }

        internal static void OnActivityChanged(GameObject go, bool nowActive)
        {
            List<Component> comps = Subtree(go, true);
            foreach (Component c in comps) Refresh(c);
            if (!nowActive)
            {
                foreach (Component c in comps)
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); }
            }
        }

        internal static void OnEnabledChanged(Behaviour b, bool enabled)
        {
            if (b._gameObject != null && b._awoken) Refresh(b);
        }

        internal static void OnParentChanged(GameObject go, bool wasActive, bool wasInPlay)
        {
            Transform parent = go._transform._parent;
            if (parent != null) SetScene(go, RootOf(parent._gameObject)._scene);
            else if (go._scene == null) SetScene(go, Scenes.ForNewObjects);
            if (wasInPlay != InPlay(go))
            {
                List<Component> comps = Subtree(go, true);
                foreach (Component c in comps) Refresh(c);
                if (wasInPlay)
                {
                    foreach (Component c in comps)
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
            }
        }

        private static void SetScene(GameObject go, SceneData scene)
        {
            go._scene = scene;
            foreach (Transform child in go._transform._children) SetScene(child._gameObject, scene);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in Subtree(go, true)) Refresh(c);
        }

        internal static void MakeAsset(GameObject go)
        {
            go._isAsset = true;
            go._scene = null;
            foreach (Component c in Subtree(go, false))
            {
                if (c._live) { c._live = false; CallDisable(c); }
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj is null || obj._destroyed) return;
            if (t <= 0f) obj._destroyQueued = true;
            _destroyQueue.Add((obj, Time.time + Math.Max(0f, t)));
        }

        private static void ProcessDestroys()
        {
            if (_destroyQueue.Count == 0) return;
            float now = Time.time;
            var due = new List<Object>();
            for (int i = 0; i < _destroyQueue.Count; i++)
            {
                if (_destroyQueue[i].due <= now) { due.Add(_destroyQueue[i].obj); _destroyQueue.RemoveAt(i); i--; }
            }
            foreach (Object o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    if (_scriptableObjects.Remove(so))
                    {
                        Messages.Set m = Messages.For(so.GetType());
                        Messages.Call(so, m.OnDisable);
                        Messages.Call(so, m.OnDestroy);
                    }
                    so._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<Component> comps = Subtree(go, false);
            foreach (Component c in comps)
                if (c._live && !c._destroyed) { c._live = false; CallDisable(c); }
            foreach (Component c in comps)
            {
                if (!c._awoken || c._destroyed) continue;
                if (c is MonoBehaviour mb) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                else Messages.Safe(c.NativeOnDestroy);
            }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
                c._destroyed = true;
                c._gameObject._destroyed = true;
            }
            Transform t = go._transform;
            t._parent?._children.Remove(t);
            t._parent = null;
            go._destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c._live) { c._live = false; CallDisable(c); }
            if (c._awoken)
            {
                if (c is MonoBehaviour mb) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                else Messages.Safe(c.NativeOnDestroy);
            }
            if (c is MonoBehaviour m) { Coroutines.StopAll(m); Invoker.Cancel(m, null); }
            c._gameObject?._components.Remove(c);
            c._destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?._gameObject;
            if (go == null) return;
            if (go._transform._parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go._isAsset) return;
            SetScene(go, Scenes.DontDestroy);
        }

        /// <summary>Destroys every object of a scene (when it unloads), the last made first.</summary>
        internal static void DestroySceneObjects(SceneData scene)
        {
            List<GameObject> roots = LiveGameObjects().ToList();
            for (int i = roots.Count - 1; i >= 0; i--)
                if (roots[i]._transform._parent == null && roots[i]._scene == scene) DestroyGameObject(roots[i]);
        }

        // ---- Async operations ----

        internal static void CompleteNextFrame(AsyncOperation op) => _pendingOps.Add((op, Time.frameCount));

        private static void CompletePendingOps()
        {
            if (_pendingOps.Count == 0) return;
            var ready = _pendingOps.FindAll(p => p.frame < Time.frameCount);
            _pendingOps.RemoveAll(p => p.frame < Time.frameCount);
            foreach (var p in ready) Messages.Safe(p.op.Complete);
        }

        // ---- Frame ----

        internal static void RequestQuit(int exitCode)
        {
            _quitRequested = true;
            _exitCode = exitCode;
        }

        public static void Frame(float unscaledDelta)
        {
            if (_quitDone) return;
            Time._frameCount++;
            Time._unscaledDeltaTime = unscaledDelta;
            Time._unscaledTime += unscaledDelta;
            float dt = Math.Min(unscaledDelta, Time.maximumDeltaTime) * Time._timeScale;
            Time._deltaTime = dt;
            Time._time += dt;

            // What the host destroyed between frames (a click, a typed line: Unity runs them in a frame's Update) is gone
            // at that frame's end, before the next frame's scripts and coroutines run.
            ProcessDestroys();
            CompletePendingOps();
            Scenes.ProcessQueue();
            RunStarts();

            float fdt = Time._fixedDeltaTime;
            while (Time._fixedTime + fdt <= Time._time + 1e-5f)
            {
                Time._fixedTime += fdt;
                Time._fixedUnscaledTime += Time._timeScale > 0f ? fdt / Time._timeScale : fdt;
                Time._inFixedTimeStep = true;
                try
                {
                    SendToStarted(s => s.FixedUpdate);
                    foreach (Component c in _natives.ToArray())
                        if (c._live && !c._destroyed) Messages.Safe(c.NativeFixedUpdate);
                    Triggers.Step();
                    Coroutines.ResumeFixed();
                }
                finally
                {
                    Time._inFixedTimeStep = false;
                }
            }

            SendToStarted(s => s.Update);
            foreach (Component c in _natives.ToArray())
                if (c._live && !c._destroyed) Messages.Safe(c.NativeUpdate);
            Invoker.Run();
            Coroutines.ResumeAfterUpdate();
            SendToStarted(s => s.LateUpdate);
            ProcessDestroys();
            Coroutines.ResumeEndOfFrame();
            ProcessDestroys();

            _gameObjects.RemoveAll(g => g._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            _natives.RemoveAll(c => c._destroyed);

            if (_quitRequested) RunQuit();
        }

        /// <summary>Sends a frame's message to each live behaviour that has started.</summary>
        private static void SendToStarted(Func<Messages.Set, MethodInfo> message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                MethodInfo m = message(Messages.For(mb.GetType()));
                if (m != null && mb._started && mb._live && !mb._destroyed) Messages.Call(mb, m);
            }
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    if (mb._started || !mb._live || mb._destroyed) continue;
                    // A script destroyed before its first frame (a duplicate singleton) never starts.
                    if (mb._destroyQueued || DestroyQueued(mb._gameObject)) continue;
                    mb._started = true;
                    any = true;
                    Messages.CallStart(mb, Messages.For(mb.GetType()).Start);
                }
            }
        }

        private static bool DestroyQueued(GameObject go)
        {
            for (Transform t = go._transform; t != null; t = t._parent)
                if (t._gameObject._destroyQueued) return true;
            return false;
        }

        private static void RunQuit()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._destroyed || !mb._awoken) continue;
                Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationQuit);
            }
            // The loaded scenes' objects go first, the DontDestroyOnLoad scene's last.
            foreach (SceneData scene in Scenes.Loaded) DestroySceneObjects(scene);
            DestroySceneObjects(Scenes.DontDestroy);
            foreach (GameObject go in LiveGameObjects().ToList())
                if (go._transform._parent == null && !go._destroyed) DestroyGameObject(go);
            _quitDone = true;
        }
    }

    /// <summary>
    /// This derives from Exception and has only a message constructor, while Unity's
    /// MissingReferenceException derives from SystemException, so a catch of SystemException does
    /// not take this one.
    /// </summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    /// <summary>
    /// This derives from Exception and has only a message constructor, while Unity's UnityException
    /// derives from SystemException, so a catch of SystemException does not take this one.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
