// Stand-in for Unity's UnityEngine.RenderMode (a canvas's render mode).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1
    }
}
