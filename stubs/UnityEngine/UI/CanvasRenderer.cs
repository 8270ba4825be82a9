// Stand-in for Unity's UnityEngine.CanvasRenderer: the colour a UI graphic is drawn with, kept (nothing is drawn).
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;

        public Color GetColor() => _color;
        public void SetColor(Color color) { _color = color; }
    }
}
