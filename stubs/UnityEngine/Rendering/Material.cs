// Stand-in for Unity's UnityEngine.Material: keeps the shader, the properties, keywords and render queue it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Shader _shader;
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Matrix4x4> _matrices = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> _offsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> _scales = new Dictionary<int, Vector2>();
        private List<string> _keywords = new List<string>();
        private int _renderQueue = -1;

        /// <summary>The renderer that made this material as its own instance (Renderer.material), if any.</summary>
        internal Renderer _instanceOf;

        public Material(Shader shader)
        {
            _shader = shader;
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            _shader = source._shader;
            name = source.name;
        }

        public Shader shader { get => _shader; set => _shader = value; }

        public Color color { get => GetColor(MainColor); set => SetColor(MainColor, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(MainTex); set => SetTextureOffset(MainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTex); set => SetTextureScale(MainTex, value); }

        /// <summary>
        /// Always _Color and _MainTex here; Unity takes the shader's properties marked [MainColor]
        /// and [MainTexture] when it has them, and only otherwise these names.
        /// </summary>
        private static int MainColor => Shader.PropertyToID("_Color");
        private static int MainTex => Shader.PropertyToID("_MainTex");

        /// <summary>True for a property the material holds a value of (set on it, or copied from another material).</summary>
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// Unity asks the shader instead, so there a property the shader declares is found even
        /// when no value was ever set.
        /// </summary>
        public bool HasProperty(int nameID)
            => _colors.ContainsKey(nameID) || _floats.ContainsKey(nameID) || _vectors.ContainsKey(nameID) ||
               _matrices.ContainsKey(nameID) || _textures.ContainsKey(nameID) || _offsets.ContainsKey(nameID) || _scales.ContainsKey(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID)
        {
            if (_colors.TryGetValue(nameID, out Color c)) return c;
            return _vectors.TryGetValue(nameID, out Vector4 v) ? new Color(v.x, v.y, v.z, v.w) : default;
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _vectors[nameID] = value;

        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => _matrices[nameID] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) => _offsets[nameID] = value;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public Vector2 GetTextureOffset(int nameID) => _offsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero;

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) => _scales[nameID] = value;
        public Vector2 GetTextureScale(int nameID) => _scales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one;

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword)) _keywords.Add(keyword);
        }
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        /// <summary>Takes every property value and keyword of the other material (the shader stays).</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            Copy(mat._colors, _colors);
            Copy(mat._floats, _floats);
            Copy(mat._vectors, _vectors);
            Copy(mat._matrices, _matrices);
            Copy(mat._textures, _textures);
            Copy(mat._offsets, _offsets);
            Copy(mat._scales, _scales);
            _keywords = new List<string>(mat._keywords);
            _renderQueue = mat._renderQueue;
        }

        private static void Copy<T>(Dictionary<int, T> from, Dictionary<int, T> to)
        {
            to.Clear();
            foreach (var kv in from) to[kv.Key] = kv.Value;
        }
    }
}
