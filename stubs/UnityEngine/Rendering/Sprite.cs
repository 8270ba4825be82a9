// Stand-in for Unity's UnityEngine.Sprite: made from a texture region and pivot (no image is cut, nothing is kept).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
}
