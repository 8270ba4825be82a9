// Stand-in for Unity's UnityEngine.MeshRenderer: shows its MeshFilter's mesh (nothing is drawn).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
