// Stand-in for Unity's UnityEngine.Events.UnityAction delegates (0 to 2 arguments).
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
