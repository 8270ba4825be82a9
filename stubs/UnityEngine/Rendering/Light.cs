// Stand-in for Unity's UnityEngine.Light: a light that can be switched on and off; it lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
    }
}
