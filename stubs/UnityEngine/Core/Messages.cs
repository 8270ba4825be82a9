// Part of the Unity stand-in (not Unity API): finds and calls script messages by name, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal sealed class Set
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
                OnApplicationQuit;
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Set> _sets = new Dictionary<Type, Set>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> _byName = new Dictionary<(Type, string), MethodInfo[]>();

        public static Set For(Type t)
        {
            if (_sets.TryGetValue(t, out Set s)) return s;
            s = new Set
            {
                Awake = Find0(t, "Awake"),
                OnEnable = Find0(t, "OnEnable"),
                Start = Find0(t, "Start"),
                Update = Find0(t, "Update"),
                LateUpdate = Find0(t, "LateUpdate"),
                FixedUpdate = Find0(t, "FixedUpdate"),
                OnDisable = Find0(t, "OnDisable"),
                OnDestroy = Find0(t, "OnDestroy"),
                OnApplicationQuit = Find0(t, "OnApplicationQuit"),
            };
            _sets[t] = s;
            return s;
        }

        private static bool IsEngineBase(Type t)
            => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(object);

        /// <summary>The most derived parameterless method of that name (any visibility).</summary>
        private static MethodInfo Find0(Type t, string name) => FindByName(t, name, 0);

        private static MethodInfo FindByName(Type t, string name, int parameters)
        {
            for (; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        private static MethodInfo[] Candidates(Type type, string name)
        {
            if (_byName.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
            }
            found = list.ToArray();
            _byName[(type, name)] = found;
            return found;
        }

        /// <summary>The method SendMessage, Invoke or StartCoroutine(string) would call with that argument.</summary>
        public static MethodInfo FindMethod(Type type, string name, object arg)
        {
            MethodInfo noArg = null;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg)) return m;
                }
                else if (noArg == null) noArg = m;
            }
            return noArg;
        }

        /// <summary>Calls a message; an exception is logged, as Unity does, and the caller goes on.</summary>
        public static object Call(object target, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            try
            {
                return m.GetParameters().Length == 0 ? m.Invoke(target, null) : m.Invoke(target, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Runs engine-side code (stand-in hooks, event handlers) the way a message runs: an exception is logged.</summary>
        public static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Start (and only Start among the lifecycle messages here) may be a coroutine.</summary>
        public static void CallStart(MonoBehaviour mb, MethodInfo m)
        {
            if (Call(mb, m) is IEnumerator routine && mb) Coroutines.Start(mb, routine, null);
        }

        /// <summary>Sends a message to every script on an active object; true if one had the method.</summary>
        public static bool SendToObject(GameObject go, string name, object value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, value);
                if (m == null) continue;
                received = true;
                object result = Call(mb, m, value);
                if (result is IEnumerator routine && mb) Coroutines.Start(mb, routine, null);
            }
            return received;
        }
    }
}
