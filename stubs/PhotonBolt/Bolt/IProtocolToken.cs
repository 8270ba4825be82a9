// Stand-in for Bolt's IProtocolToken: user data that writes itself to a packet and reads itself back.
using UdpKit;

namespace Bolt
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }
}
