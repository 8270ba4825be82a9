// Stand-in for the base of Bolt's compiled entity states: keeps the property callbacks and fires them on change.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    /// <summary>
    /// The state classes compiled from the game's assets derive from this and call Changed when a
    /// property takes a new value.
    /// </summary>
    public abstract class NetworkState : IState
    {
        static readonly Dictionary<Type, Type> s_implementations = new Dictionary<Type, Type>();

        readonly Dictionary<string, PropertyCallbackSimple> _callbacks = new Dictionary<string, PropertyCallbackSimple>();

        /// <summary>The entity this state belongs to; the properties changed since its owner last sent them.</summary>
        internal BoltEntity entity;
        internal readonly HashSet<string> changed = new HashSet<string>();
        /// <summary>The transform the Transform property replicates, and where it stood when last sent.</summary>
        internal Transform simulate;
        internal Vector3 sentPosition;
        internal Quaternion sentRotation;

        public void AddCallback(string path, PropertyCallbackSimple callback)
        {
            PropertyCallbackSimple existing;
            _callbacks.TryGetValue(path, out existing);
            _callbacks[path] = existing + callback;
        }

        public void SetTransforms(NetworkTransform transform, Transform simulate)
        {
            this.simulate = simulate;
        }

        protected void Changed(string path)
        {
            PropertyCallbackSimple callback;
            if (_callbacks.TryGetValue(path, out callback) && callback != null)
            {
                callback();
            }
            if (entity != null)
            {
                changed.Add(path);
            }
        }

        /// <summary>The property's current value, as Bolt packs it for the other peers.</summary>
        internal object Value(string path)
        {
            System.Reflection.PropertyInfo property = GetType().GetProperty(path);
            return property != null ? property.GetValue(this) : null;
        }

        /// <summary>A new state of the compiled class that implements the given state interface.</summary>
        internal static object Create(Type stateInterface)
        {
            Type implementation;
            if (!s_implementations.TryGetValue(stateInterface, out implementation))
            {
                foreach (Type type in stateInterface.Assembly.GetTypes())
                {
                    if (!type.IsAbstract && typeof(NetworkState).IsAssignableFrom(type) && stateInterface.IsAssignableFrom(type))
                    {
                        implementation = type;
                        break;
                    }
                }
                s_implementations[stateInterface] = implementation;
            }

            if (implementation == null)
            {
                throw new InvalidOperationException("Bolt: no compiled state implements " + stateInterface);
            }
            return Activator.CreateInstance(implementation);
        }
    }
}
