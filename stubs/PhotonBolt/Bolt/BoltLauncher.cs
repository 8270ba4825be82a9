// Stand-in for Bolt's BoltLauncher: starts this process as host or client, and stops it.
using BoltInternal;
using UdpKit;

public static class BoltLauncher
{
    public static void SetUdpPlatform(UdpPlatform platform)
    {
        BoltCore.SetPlatform(platform);
    }

    public static void StartServer(int port)
    {
        BoltCore.Start(true);
    }

    public static void StartClient(int port)
    {
        BoltCore.Start(false);
    }

    public static void Shutdown()
    {
        BoltCore.Shutdown(false);
    }
}
