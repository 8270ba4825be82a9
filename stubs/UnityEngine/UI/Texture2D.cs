// Placeholder for Unity's UnityEngine.Texture2D (partial, no members yet) so that Sprite.Create compiles.
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
    }
}
