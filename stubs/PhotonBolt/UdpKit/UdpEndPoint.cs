// Stand-in for UdpKit's UdpEndPoint: the address a connection request came from (a number per peer here).
namespace UdpKit
{
    public struct UdpEndPoint
    {
        public readonly ushort Port;

        public UdpEndPoint(ushort port)
        {
            Port = port;
        }

        public override string ToString()
        {
            return "[EndPoint loopback:" + Port + "]";
        }
    }
}
