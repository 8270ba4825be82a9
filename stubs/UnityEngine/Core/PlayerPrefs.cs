// Stand-in for Unity's UnityEngine.PlayerPrefs: keys kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        internal static void Reset() { _values = null; }
    }
}
