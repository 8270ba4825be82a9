// Placeholder for Unity's UnityEngine.Texture (partial, no members yet) so that RawImage.texture compiles.
namespace UnityEngine
{
    public partial class Texture : Object
    {
    }
}
