// Stand-in for Unity's UnityEngine.Sprite: a blank placeholder asset (no image data; partial, for the rendering stand-in).
namespace UnityEngine
{
    public sealed partial class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
}
