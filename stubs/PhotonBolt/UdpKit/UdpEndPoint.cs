// Stand-in for UdpKit's UdpEndPoint: the address a connection request came from (a number per peer here).
namespace UdpKit
{
    public struct UdpEndPoint
    {
        internal readonly ushort Port;

        internal UdpEndPoint(ushort port)
        {
            Port = port;
        }

        public override string ToString()
        {
            return "[EndPoint loopback:" + Port + "]";
        }
    }
}
