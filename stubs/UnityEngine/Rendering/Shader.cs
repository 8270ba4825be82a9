// Stand-in for Unity's UnityEngine.Shader: a named shader (nothing is compiled); property names map to stable ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly List<string> _names = new List<string>();

        public static int PropertyToID(string name)
        {
            name ??= "";
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id))
                {
                    id = _names.Count;
                    _names.Add(name);
                    _ids[name] = id;
                }
                return id;
            }
        }
    }
}
