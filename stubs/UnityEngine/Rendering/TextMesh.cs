// Stand-in for Unity's UnityEngine.TextMesh: 3D text whose string, font and colour are kept (nothing is drawn).
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
