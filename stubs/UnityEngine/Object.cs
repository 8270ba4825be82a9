// Stand-in for Unity's UnityEngine.Object (placeholder until the core lands).
namespace UnityEngine
{
    public class Object
    {
    }
}
