// Stand-in for Unity's UnityEngine.WrapMode (how curves and clips behave past their ends).
namespace UnityEngine
{
    public enum WrapMode
    {
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8
    }
}
