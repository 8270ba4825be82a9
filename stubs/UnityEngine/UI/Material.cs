// Placeholder for Unity's UnityEngine.Material (partial, no members yet) so that Graphic.material compiles.
namespace UnityEngine
{
    public partial class Material : Object
    {
    }
}
