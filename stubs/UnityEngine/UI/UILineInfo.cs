// Stand-in for Unity's UnityEngine.UILineInfo: one line of laid-out text.
namespace UnityEngine
{
    public struct UILineInfo
    {
        public int height;
    }
}
