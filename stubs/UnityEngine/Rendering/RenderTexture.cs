// Stand-in for Unity's UnityEngine.RenderTexture: a render target of a size (nothing is drawn into it).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
    }
}
