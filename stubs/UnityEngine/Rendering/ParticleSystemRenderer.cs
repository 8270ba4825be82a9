// Stand-in for Unity's UnityEngine.ParticleSystemRenderer: the renderer of a particle system (its materials, kept).
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
