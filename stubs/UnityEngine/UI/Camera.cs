// Placeholder for Unity's UnityEngine.Camera (partial, no members yet) so that Canvas.worldCamera compiles.
namespace UnityEngine
{
    public sealed partial class Camera : Behaviour
    {
    }
}
