// Stand-in for Unity's UnityEngine.Shader: a named shader (nothing is compiled); property names map to stable ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly List<string> _names = new List<string>();
        private static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

        /// <summary>The shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!_found.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader { name = name };
                _found[name] = shader;
            }
            return shader;
        }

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

        internal static string NameOf(int id)
        {
            lock (_ids) return id >= 0 && id < _names.Count ? _names[id] : "";
        }
    }
}
