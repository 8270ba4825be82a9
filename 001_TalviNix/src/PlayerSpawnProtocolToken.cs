/*
 * Extends the room player token by appending the spawned entity id after the base fields, in the
 * same order in Read and Write.
 */
using UdpKit;
using Bolt;
using TalviNix.Serialization;

namespace TalviNix
{
    public class PlayerSpawnProtocolToken : RoomPlayerToken
    {
        public uint entityId;
        public string prefabName;

        public override void Read (UdpPacket packet)
        {
            base.Read(packet);
            entityId = packet.ReadUInt();
        }

        public override void Write (UdpPacket packet)
        {
            base.Write (packet);
            packet.WriteUInt(entityId);
        }
    }
}
