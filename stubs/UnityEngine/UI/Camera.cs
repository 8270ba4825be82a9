// Placeholder for Unity's UnityEngine.Camera, so the UI stand-in (Canvas.worldCamera, RectTransformUtility) compiles;
// partial: the rendering stand-in gives it its members.
namespace UnityEngine
{
    public sealed partial class Camera : Behaviour
    {
    }
}
