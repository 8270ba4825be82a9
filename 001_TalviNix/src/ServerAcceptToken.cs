/*
 * Describes what a server sends when it accepts a connection: a group id, a custom byte blob, a
 * list of groups with sizes, and a room, character and customization token for each player. Read
 * rebuilds every array from the counts it finds in the packet. Write relies on the caller having
 * set the counts and arrays to agree. The late-join subclass adds match state and map index after
 * the base payload and reports itself through IsLateJoin.
 */
using UdpKit;
using Bolt;
using UnityEngine;
using Bolt.Utils;
namespace TalviNix
{
    public class ServerAcceptToken : IProtocolToken
    {
        public int groupId;

        public ushort customDataLength = 0;
        public byte[] customData;

        public ushort groupsCount = 0;
        public GroupData[] groupDatas;

        public ushort playerCount;
        public RoomPlayerToken[] roomPlayers;
        public CharacterDescriptionToken[] characterDescriptions;
        public CustomizationConfigToken[] customizationConfigs;

        /// <summary>
        /// Lets a receiver tell the two accept variants apart without a type check; the base
        /// returns false.
        /// </summary>
        public virtual bool IsLateJoin()
        {
            return false;
        }

        public virtual void Read(UdpPacket packet)
        {
            // groupId travels as a 16-bit short and is widened back to an int here.
            groupId = packet.ReadShort();
            customDataLength = packet.ReadUShort();
            // The length prefix tells the reader how many bytes belong to the blob.
            customData = packet.ReadByteArray(customDataLength);

            groupsCount = packet.ReadUShort();
            groupDatas = new GroupData[groupsCount];
            for (int i = 0; i < groupsCount; i++)
            {
                groupDatas[i] = new GroupData(packet);
            }

            playerCount = packet.ReadUShort();
            roomPlayers = new RoomPlayerToken[playerCount];
            characterDescriptions = new CharacterDescriptionToken[playerCount];
            customizationConfigs = new CustomizationConfigToken[playerCount];

            // Each player's three tokens are interleaved, room then character then customization,
            // rather than sent as three separate runs.
            for (int p = 0; p < playerCount; p++)
            {
                roomPlayers[p] = new RoomPlayerToken();
                roomPlayers[p].Read(packet);
                characterDescriptions[p] = new CharacterDescriptionToken();
                characterDescriptions[p].Read(packet);
                customizationConfigs[p] = new CustomizationConfigToken();
                customizationConfigs[p].Read(packet);
            }
        }

        public virtual void Write(UdpPacket packet)
        {
            packet.WriteShort((short)groupId);

            packet.WriteUShort(customDataLength);
            // customDataLength must equal the number of bytes in customData, since the reader
            // takes exactly that many; a mismatch shifts every later field.
            packet.WriteByteArray(customData);

            packet.WriteUShort(groupsCount);

            // groupDatas needs at least groupsCount entries, and each player array needs at least
            // playerCount, or these loops throw.
            for (int i = 0; i < groupsCount; i++)
            {
                groupDatas[i].WriteToPacket(packet);
            }

            packet.WriteUShort(playerCount);

            for (int p = 0; p < playerCount; p++)
            {
                roomPlayers[p].Write(packet);
                characterDescriptions[p].Write(packet);
                customizationConfigs[p].Write(packet);
            }
        }

        public class GroupData
        {
            public int groupId;
            public int size;

            public GroupData(UdpPacket udpPacket)
            {
                groupId = udpPacket.ReadInt();
                size = udpPacket.ReadInt();
            }

            public GroupData(int groupId, int size)
            {
                this.groupId = groupId;
                this.size = size;
            }

            public void WriteToPacket(UdpPacket udpPacket)
            {
                udpPacket.WriteInt(groupId);
                udpPacket.WriteInt(size);
            }
        }
    }

    public class LateJoin_ServerAcceptToken : ServerAcceptToken
    {
        /// <summary>
        /// Sent as a ushort after the base payload, so State values must fit that range.
        /// </summary>
        public MatchManager.State serverState;
        public ushort mapIndex;

        public override bool IsLateJoin()
        {
            return true;
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            serverState = (MatchManager.State)packet.ReadUShort();
            mapIndex = packet.ReadUShort();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteUShort((ushort)serverState);
            packet.WriteUShort(mapIndex);
        }

    }

}
