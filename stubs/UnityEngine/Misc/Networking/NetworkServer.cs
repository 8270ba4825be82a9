// Stand-in for the legacy UnityEngine.Networking.NetworkServer: no server runs here.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => false;
    }
}
