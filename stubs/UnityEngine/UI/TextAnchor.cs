// Stand-in for Unity's UnityEngine.TextAnchor (where text sits in its box).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0
    }
}
