// Placeholder for Unity's UnityEngine.Texture, so the UI stand-in (RawImage.texture) compiles;
// partial: the rendering stand-in gives it its members.
namespace UnityEngine
{
    public partial class Texture : Object
    {
    }
}
