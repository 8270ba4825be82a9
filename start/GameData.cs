using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Object = UnityEngine.Object;

namespace TalviNix.Start
{
    /// <summary>
    /// The game's data files (001_TalviNix/data, copied beside the program), read as Unity reads serialized data:
    /// each file but the components files is a JSON array of assets ({"type": the game's ScriptableObject type, "name", then
    /// its fields; a UnityEngine.TextAsset gives instead the "file" whose text it holds}); components.json (and components_*.json, e.g. a mode's) gives, by full component type name, the fields
    /// the scenes' objects hold (one value per field, as a scene holds one: a list is never joined to another file's). A field that references an asset gives the asset's name (or a list of names); the rest
    /// goes through JsonUtility.
    /// </summary>
    public static class GameData
    {
        private const BindingFlags c_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static JObject _components = new JObject();
        private static readonly Dictionary<string, JObject> _plainData = new Dictionary<string, JObject>();

        public static string Folder { get; private set; }

        /// <summary>Reads every data file of the folder (default: "data" beside the program) and makes its assets.</summary>
        public static void Load(string folder = null)
        {
            Folder = folder ?? Path.Combine(AppContext.BaseDirectory, "data");
            _assets.Clear();
            _plainData.Clear();
            _components = new JObject();
            var entries = new List<(Object asset, JObject fields)>();
            foreach (string file in Directory.GetFiles(Folder, "*.json"))
            {
                JToken json = JToken.Parse(File.ReadAllText(file));
                if (Path.GetFileName(file).StartsWith("components", StringComparison.Ordinal))
                {
                    _components.Merge(json, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    continue;
                }
                foreach (JObject entry in (JArray)json)
                {
                    Type type = _FindType((string)entry["type"]) ?? typeof(Rewired.ReInput).Assembly.GetType((string)entry["type"])
                        ?? typeof(Steamworks.CSteamID).Assembly.GetType((string)entry["type"])
                        ?? typeof(PlayFab.PlayFabClientAPI).Assembly.GetType((string)entry["type"]);
                    if (type == null) throw new InvalidDataException(file + ": no asset type " + entry["type"]);
                    if (!typeof(Object).IsAssignableFrom(type))
                    {
                        // A vendor's data class that a scene object holds (e.g. Rewired's input data, the stand-in Steam user, the title's news): kept as written.
                        _plainData.Add((string)entry["name"], entry);
                        continue;
                    }
                    if (type == typeof(TextAsset))
                    {
                        // A text asset is the file it names (beside the data files), as Unity imports it.
                        _assets.Add((string)entry["name"], new TextAsset(File.ReadAllText(Path.Combine(Folder, (string)entry["file"]))) { name = (string)entry["name"] });
                        continue;
                    }
                    var asset = Host.MakeDataAsset(type);
                    asset.name = (string)entry["name"];
                    _assets.Add(asset.name, asset);
                    entry.Remove("type");
                    entry.Remove("name");
                    entries.Add((asset, entry));
                }
            }
            // Fields are read once every asset exists, so assets may reference each other in any order.
            foreach (var (asset, fields) in entries)
            {
                _FillEmpty(asset, 0);
                Read(asset, fields);
            }
            // Then they wake, as Unity's loaded assets do (OnEnable sees their data).
            foreach (var (asset, _) in entries) Host.LoadDataAsset((ScriptableObject)asset);
        }

        public static T Asset<T>(string name) where T : Object
        {
            if (!_assets.TryGetValue(name, out Object asset) || !(asset is T typed))
                throw new KeyNotFoundException("No " + typeof(T).Name + " named " + name + " in " + Folder);
            return typed;
        }

        /// <summary>An entry of a data class that is no asset, as the file writes it.</summary>
        public static JObject Data(string name)
        {
            if (!_plainData.TryGetValue(name, out JObject entry)) throw new KeyNotFoundException("No data named " + name + " in " + Folder);
            return entry;
        }

        /// <summary>
        /// The tournament the title's data runs: its rules (written as the game's JSON) as their text, and its last one's
        /// end, the data's days before this run.
        /// </summary>
        public static PlayFab.Hosting.Tournament Tournament(string name)
        {
            JObject entry = Data(name);
            return new PlayFab.Hosting.Tournament
            {
                Rules = entry["Rules"].ToString(Formatting.None),
                LeaderboardIteration = (int)entry["LeaderboardIteration"],
                ResetSeconds = (int)entry["ResetSeconds"],
                LastEnd = DateTime.UtcNow.Date.AddDays(-(int)entry["DaysSinceLastEnd"])
            };
        }

        /// <summary>Every asset of that type, in the order the files list them.</summary>
        public static List<T> All<T>() where T : Object
        {
            var all = new List<T>();
            foreach (Object asset in _assets.Values)
                if (asset is T typed) all.Add(typed);
            return all;
        }

        /// <summary>Gives the component the fields components.json holds for its type (nothing if none).</summary>
        public static T Read<T>(T component) where T : Component
        {
            if (_components[component.GetType().FullName] is JObject fields) Read(component, fields);
            return component;
        }

        private static void Read(object target, JObject fields)
        {
            var plain = new JObject();
            foreach (JProperty p in fields.Properties())
            {
                FieldInfo field = _FindField(target.GetType(), p.Name);
                if (field != null && _IsReference(field.FieldType)) field.SetValue(target, _Resolve(field.FieldType, p.Value));
                else plain.Add(p.Name, p.Value);
            }
            JsonUtility.FromJsonOverwrite(plain.ToString(), target);
            // Assets referenced from inside nested serialized objects.
            foreach (JProperty p in plain.Properties())
            {
                FieldInfo field = _FindField(target.GetType(), p.Name);
                if (field == null) continue;
                object value = field.GetValue(target);
                if (p.Value is JObject inner && value != null && !field.FieldType.IsValueType) Read(value, inner);
                else if (p.Value is JArray items && value is IList list)
                {
                    for (int i = 0; i < items.Count && i < list.Count; i++)
                    {
                        if (!(items[i] is JObject item) || list[i] == null) continue;
                        // A struct element is read in its boxed copy, which then replaces it.
                        object element = list[i];
                        Read(element, item);
                        if (element.GetType().IsValueType) list[i] = element;
                    }
                }
            }
        }

        /// <summary>
        /// As a serialized asset comes out of Unity: a collection or serializable object the data leaves out is empty,
        /// never null (to the depth Unity serializes).
        /// </summary>
        private static void _FillEmpty(object target, int depth)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(c_fields))
                {
                    if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    Type type = field.FieldType;
                    object value = field.GetValue(target);
                    if (value == null)
                    {
                        if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                        else if (type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
                                 && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
                            value = Activator.CreateInstance(type);
                        else continue;
                        field.SetValue(target, value);
                        if (!type.IsArray && !type.IsGenericType) _FillEmpty(value, depth + 1);
                    }
                }
            }
        }

        private static bool _IsReference(Type type)
        {
            if (type.IsArray) type = type.GetElementType();
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) type = type.GetGenericArguments()[0];
            return typeof(Object).IsAssignableFrom(type);
        }

        private static object _Resolve(Type type, JToken names)
        {
            if (type.IsArray || type.IsGenericType)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JToken name in names) list.Add(_ResolveOne(element, name));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return _ResolveOne(type, names);
        }

        private static Object _ResolveOne(Type type, JToken name)
        {
            if (name.Type == JTokenType.Null) return null;
            if (!_assets.TryGetValue((string)name, out Object asset) || !type.IsInstanceOfType(asset))
                throw new InvalidDataException("No " + type.Name + " named " + name + " in " + Folder);
            return asset;
        }

        private static FieldInfo _FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, c_fields);
                if (f != null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return f;
            }
            return null;
        }

        private static Type _FindType(string name)
        {
            foreach (Assembly assembly in new[] { typeof(GameManagers).Assembly, typeof(Object).Assembly, typeof(TMPro.TMP_SpriteAsset).Assembly })
            {
                Type type = assembly.GetType(name);
                if (type != null) return type;
            }
            return null;
        }
    }
}
