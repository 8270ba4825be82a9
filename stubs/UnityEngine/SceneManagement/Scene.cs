// Stand-in for Unity's UnityEngine.SceneManagement.Scene: a handle to a loaded scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneData Data => SceneData.Get(m_Handle);
        public string name => Data?.Name;
        public bool isLoaded => Data != null && Data.IsLoaded;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    /// <summary>The engine's record of a scene (not Unity API).</summary>
    internal sealed class SceneData
    {
        private static readonly Dictionary<int, SceneData> _all = new Dictionary<int, SceneData>();
        private static int _nextHandle;

        public readonly int Id;
        public readonly string Name;
        public bool IsLoaded;

        public SceneData(string name)
        {
            Id = ++_nextHandle;
            Name = name;
            _all[Id] = this;
        }

        public Scene Handle => new Scene(Id);

        public static SceneData Get(int handle) => handle != 0 && _all.TryGetValue(handle, out SceneData d) ? d : null;

        public static void Reset() => _all.Clear();
    }
}
