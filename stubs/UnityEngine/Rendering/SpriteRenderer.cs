// Stand-in for Unity's UnityEngine.SpriteRenderer: its sprite and colour, kept (nothing is drawn).
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
