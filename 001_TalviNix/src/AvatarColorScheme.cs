/*
 * Maps names to materials in an editor-created asset; GetElement returns the first entry whose
 * name matches, or null when elements is unset.
 */
using UnityEngine;
using System;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AvatarColorScheme", menuName = "TalviNix/Config/AvatarColorScheme")]
    public class AvatarColorScheme : ScriptableObject
    {
        [System.Serializable]
        public class Element
        {
            public string name;
            public Material material;
        }

        public Element[] elements;

        public Element GetElement(string name)
        {
            if (elements != null)
            {
                // Both names are lowered before comparing, so "Red" and "red" match; with no match
                // Array.Find yields null.
                return Array.Find(elements, e => e.name.ToLower().Equals(name.ToLower()));
            }

            return null;
        }
    }
}
