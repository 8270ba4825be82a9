// Stand-in for Unity's UnityEngine.Component: the part of a GameObject, with the object's lookups forwarded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _live;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?._transform;
        public string tag { get => _gameObject.tag; }

        internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();
        internal override void SetName(string value)
        {
            if (_gameObject != null) _gameObject.name = value; else base.SetName(value);
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => _gameObject.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);

        // Hooks for the engine's own components (renderers, agents, audio, ...): called as messages are
        // for scripts. Stand-ins in this assembly override the ones they need.

        /// <summary>First time the component is live (its object active and in play).</summary>
        internal virtual void NativeAwake() { }
        /// <summary>The component becomes live and enabled.</summary>
        internal virtual void NativeOnEnable() { }
        /// <summary>The component stops being live and enabled.</summary>
        internal virtual void NativeOnDisable() { }
        /// <summary>The component is destroyed.</summary>
        internal virtual void NativeOnDestroy() { }
        /// <summary>Once a frame, after the scripts' Update, while live and enabled (only if overridden).</summary>
        internal virtual void NativeUpdate() { }
        /// <summary>Once a fixed step, after the scripts' FixedUpdate, while live and enabled (only if overridden).</summary>
        internal virtual void NativeFixedUpdate() { }

        /// <summary>Whether the component counts as enabled (Behaviour and some others can be switched off).</summary>
        internal virtual bool IsEnabledForEngine => true;
    }
}
