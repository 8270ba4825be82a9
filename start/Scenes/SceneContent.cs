using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using Object = UnityEngine.Object;

namespace TalviNix.Start
{
    /// <summary>
    /// What a scene holds: its root objects, kept as prefabs and copied into the scene each time the game loads it, as
    /// Unity copies a scene's serialized objects (so the fields Unity serializes come out as it gives them: empty lists
    /// rather than null). Every component added here takes the fields components.json holds for its type.
    /// </summary>
    public sealed class SceneContent
    {
        public string Name { get; }

        /// <summary>The root objects in the order they wake.</summary>
        public List<GameObject> Objects { get; } = new List<GameObject>();

        public SceneContent(string name)
        {
            Name = name;
        }

        /// <summary>A root object of the scene with these components.</summary>
        public GameObject Add(string name, params Type[] components)
        {
            GameObject go = Prefab(name, components);
            Objects.Add(go);
            return go;
        }

        /// <summary>A prefab (not placed in any scene) with these components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = Host.NewAsset(name);
            foreach (Type type in components) GameData.Read(go.AddComponent(type));
            return go;
        }

        /// <summary>A child object with these components (a UI object if it has a RectTransform-based part).</summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            foreach (Type type in components) GameData.Read(go.AddComponent(type));
            return go;
        }

        /// <summary>Lets the game load the scene by its name (from its bundle).</summary>
        public void Register()
        {
            Bundles.Scene(Name);
            Host.RegisterScene(Name, () =>
            {
                foreach (GameObject prefab in Objects) Object.Instantiate(prefab).name = prefab.name;
            });
        }
    }
}
