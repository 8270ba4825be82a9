// Stand-in for Unity's UnityEngine.MotionVectorGenerationMode.
namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1
    }
}
