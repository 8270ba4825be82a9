// Stand-in for Unity's UnityEngine.Rendering.CommandBuffer: a named list of draw commands that is never run (nothing is drawn).
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void Clear() { }

        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { }
    }
}
