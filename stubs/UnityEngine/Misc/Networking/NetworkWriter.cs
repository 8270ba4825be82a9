// Stand-in for the legacy UnityEngine.Networking.NetworkWriter: no connection sends what it is given, so it keeps nothing.
namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        public void Write(string value)
        {
        }
    }
}
