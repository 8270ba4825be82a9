// Stand-in for Unity's UnityEngine.TrailRenderer: its settings, kept; it leaves no trail.
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        /// <summary>There are no trail points to remove.</summary>
        public void Clear() { }
    }
}
