// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer: a renderer of a skinned mesh (no skinning is done).
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
