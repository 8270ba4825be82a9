/*
 * Sends a disconnect reason as a plain int, which Read casts back, so both ends need the same
 * DisconnectReason numbering.
 */
using UdpKit;
using Bolt;

namespace TalviNix
{
    public class DisconnectToken : IProtocolToken
    {
        public DisconnectReason reason;

        public void Read(UdpPacket packet)
        {
            reason = (DisconnectReason)packet.ReadInt();
        }

        public void Write(UdpPacket packet)
        {
            packet.WriteInt((int)reason);
        }
    }
}
