// Stand-in for Unity's UnityEngine.TextGenerationSettings: how a UI text asks to be laid out.
namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
    }
}
