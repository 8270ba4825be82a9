/*
 * Keeps a static name-to-GameObject registry. Each SceneFolder registers itself in Awake under
 * folderName, and a later one with the same name replaces the earlier one. OnDestroy removes the
 * name, and GetFolder returns null for names that are not registered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class SceneFolder : MonoBehaviour
    {
        private static Dictionary<string, GameObject> _folders;

        public string folderName;

        private void Awake()
        {
            if (_folders == null)
            {
                _folders = new Dictionary<string, GameObject>();
            }

            if (_folders.ContainsKey(folderName))
            {
                _folders[folderName] = gameObject;
            }
            else
            {
                _folders.Add(folderName, gameObject);
            }
        }

        private void OnDestroy()
        {
            if (_folders != null && _folders.ContainsKey(folderName))
                _folders.Remove(folderName);
        }

        public static GameObject GetFolder(string name)
        {
            if (_folders != null && _folders.ContainsKey(name))
                return _folders[name];

            return null;
        }
    }
}//end of namespace
