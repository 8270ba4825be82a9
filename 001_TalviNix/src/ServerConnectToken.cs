/*
 * Carries what a client sends when connecting: a moniker, its group size and a join key, written
 * and read in that fixed order.
 */
using UdpKit;
using Bolt;

namespace TalviNix
{
    public class ServerConnectToken : IProtocolToken
    {
        public string moniker;
        public int groupSize;
        public int joinKey;

        public void Read(UdpPacket packet)
        {
            moniker = packet.ReadString();
            groupSize = packet.ReadInt();
            joinKey = packet.ReadInt();
        }

        public void Write(UdpPacket packet)
        {
            packet.WriteString(moniker);
            packet.WriteInt(groupSize);
            packet.WriteInt(joinKey);
        }
    }
}
