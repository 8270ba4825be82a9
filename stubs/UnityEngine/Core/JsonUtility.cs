// Stand-in for Unity's UnityEngine.JsonUtility, on Newtonsoft.Json: the fields Unity serializes, nothing else.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _write = new JsonSerializerSettings
        {
            ContractResolver = UnityContractResolver.Instance,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
        };
        private static readonly JsonSerializerSettings _read = new JsonSerializerSettings
        {
            ContractResolver = UnityContractResolver.Instance,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Newtonsoft writes a top-level array, list or primitive as bare JSON here, where
            // Unity's ToJson handles only objects and writes "{}" for a top-level array.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _write);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // A top-level array or primitive is read here as well, while Unity's FromJson throws
            // an ArgumentException because the JSON must represent an object type.
            return JsonConvert.DeserializeObject(json, type, _read);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, _read);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            public static readonly UnityContractResolver Instance = new UnityContractResolver();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (SerializedFields.IsSerializedField(f)) members.Add(f);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                Type ft = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(ft)) p.Converter = ObjectRefConverter.Instance;
                else if ((ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType())) ||
                         (ft.IsGenericType && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0])))
                    p.ItemConverter = ObjectRefConverter.Instance;
                if (ft == typeof(string) || ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                    p.ValueProvider = new NotNullProvider(p.ValueProvider, ft);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// <summary>Unity writes "" and [] where a string or a collection is null.</summary>
        private sealed class NotNullProvider : IValueProvider
        {
            private readonly IValueProvider _inner;
            private readonly Type _type;

            public NotNullProvider(IValueProvider inner, Type type) { _inner = inner; _type = type; }

            public object GetValue(object target)
                => _inner.GetValue(target) ?? (_type == typeof(string) ? "" : SerializedFields.NewEmpty(_type));
            public void SetValue(object target, object value) => _inner.SetValue(target, value);
        }

        /// <summary>References to engine objects are written as {"instanceID":n}, as Unity does; they read back as nothing.</summary>
        private sealed class ObjectRefConverter : JsonConverter
        {
            public static readonly ObjectRefConverter Instance = new ObjectRefConverter();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return existingValue;
            }
        }
    }
}
