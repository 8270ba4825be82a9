// Stand-in for the legacy UnityEngine.Networking.NetworkClient: no client is connected here.
namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        public static bool active => false;
    }
}
