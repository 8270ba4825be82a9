// Placeholder for Unity's UnityEngine.Material, so the UI stand-in (Graphic.material) compiles;
// partial: the rendering stand-in gives it its members.
namespace UnityEngine
{
    public partial class Material : Object
    {
    }
}
