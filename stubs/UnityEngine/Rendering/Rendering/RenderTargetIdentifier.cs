// Stand-in for Unity's UnityEngine.Rendering.RenderTargetIdentifier: names a render target (a built-in one here).
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }
}
