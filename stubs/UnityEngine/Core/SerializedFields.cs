// Part of the Unity stand-in (not Unity API): which fields Unity's serializer keeps (shared by Instantiate and JsonUtility).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, bool> _serializable = new Dictionary<Type, bool>();

        /// <summary>Public or [SerializeField], not static, const, readonly or [NonSerialized], of a type Unity serializes.</summary>
        public static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        public static bool IsSerializableType(Type t, bool allowCollection)
        {
            // Every .NET primitive counts as serializable here, IntPtr and UIntPtr included,
            // although Unity's serializer does not keep fields of those two types.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], false);
            }
            if (t.IsArray || t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object) || t == typeof(decimal))
                return false;
            if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t)) return false;
            if (_serializable.TryGetValue(t, out bool ok)) return ok;
            ok = t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
            _serializable[t] = ok;
            return ok;
        }

        /// <summary>What Unity's serializer gives back where a field held nothing: "", an empty collection, a new object.</summary>
        public static object NewEmpty(Type t)
        {
            if (t == typeof(string)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract || t.IsInterface) return null;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return null;
            try { return Activator.CreateInstance(t, true); }
            catch (Exception) { return null; }
        }
    }
}
