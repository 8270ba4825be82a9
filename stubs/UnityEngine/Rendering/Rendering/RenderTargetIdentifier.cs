// Stand-in for Unity's UnityEngine.Rendering.RenderTargetIdentifier: names a render target (a built-in one here).
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType _type;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            _type = type;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }
}
