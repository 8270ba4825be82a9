// Placeholder for Unity's UnityEngine.Texture2D, so the UI stand-in (Sprite.Create) compiles;
// partial: the rendering stand-in gives it its members.
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
    }
}
