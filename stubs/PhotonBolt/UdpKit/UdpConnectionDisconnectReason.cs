// Stand-in for UdpKit's UdpConnectionDisconnectReason: why a connection ended.
namespace UdpKit
{
    public enum UdpConnectionDisconnectReason
    {
        Unknown,
        Timeout,
        Disconnected
    }
}
