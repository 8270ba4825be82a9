/*
 * Carries the data needed to spawn an actor over the network. Write emits entity id, owner entity
 * id, id, prefab name and scene flag, and Read takes them back in that same order.
 */
using UdpKit;
using Bolt;

namespace TalviNix
{
    public class ActorSpawnProtocolToken : IProtocolToken
    {
        public uint entityId;
        public uint ownerEntityId;
        public int id;
        public string prefabName;
        public bool sceneActor;

        /// <summary>
        /// The packet has no field tags, so this order must match Write exactly.
        /// </summary>
        public void Read (UdpPacket packet)
        {
            entityId = packet.ReadUInt();
            ownerEntityId = packet.ReadUInt();
            id = packet.ReadInt();
            prefabName = packet.ReadString();
            sceneActor = packet.ReadBool();
        }

        public void Write (UdpPacket packet)
        {
            packet.WriteUInt(entityId);
            packet.WriteUInt(ownerEntityId);
            packet.WriteInt(id);
            packet.WriteString(prefabName);
            packet.WriteBool(sceneActor);
        }
    }
}
