/*
 * Serializes one room player's slot data into a Bolt packet and back: ids, name, AI level,
 * faction, team, ready and join flags, and the playFabId string. Read and Write walk the fields in
 * the same order with matching types, so the two sides stay in step.
 */
using System.Text;
using UdpKit;

namespace TalviNix
{
    public class RoomPlayerToken : Bolt.IProtocolToken
    {
        // NOTE short is int16 in C#

        public short groupId;
        public short localId;
        public string name;
        public short aiLevel;
        public short faction;
        public bool ready;
        public bool lateJoiner;
        public bool unSlotted;
        public short teamId;
        public string playFabId;

        public virtual void Read( UdpPacket packet )
        {
            groupId = packet.ReadShort();
            localId = packet.ReadShort();
            name = packet.ReadString();
            aiLevel = packet.ReadShort();
            faction = packet.ReadShort();
            ready = packet.ReadBool();
            lateJoiner = packet.ReadBool();
            unSlotted = packet.ReadBool();
            teamId = packet.ReadShort();
            // The playFabId string is read as ASCII to match Write, while name uses the packet's
            // default string encoding on both sides.
            playFabId = packet.ReadString( Encoding.ASCII );
        }

        /// <summary>
        /// Values are read back purely by position, so any field added, removed or reordered here
        /// must be mirrored in Read.
        /// </summary>
        public virtual void Write( UdpPacket packet )
        {
            packet.WriteShort( groupId );
            packet.WriteShort( localId );
            packet.WriteString( name );
            packet.WriteShort( aiLevel );
            packet.WriteShort( faction );
            packet.WriteBool( ready );
            packet.WriteBool( lateJoiner );
            packet.WriteBool( unSlotted );
            packet.WriteShort( teamId );
            packet.WriteString( playFabId, Encoding.ASCII );
        }
    }
}
