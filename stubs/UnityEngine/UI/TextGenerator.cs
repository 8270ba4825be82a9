// Stand-in for Unity's UnityEngine.TextGenerator: no glyph is laid out here, so it yields no vertices and no lines.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TextGenerator
    {
        private static readonly UIVertex[] NoVerts = new UIVertex[0];

        public TextGenerator(int initialCapacity) { }

        public bool Populate(string str, TextGenerationSettings settings) => true;

        public int vertexCount => 0;
        public IList<UIVertex> verts => NoVerts;
        public UILineInfo[] GetLinesArray() => new UILineInfo[0];
    }
}
