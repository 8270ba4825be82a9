// Stand-in for Unity's UnityEngine.Graphics: the copies between textures that post effects ask for; nothing is drawn.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }
}
