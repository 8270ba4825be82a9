/*
 * Network tokens that let Bolt events carry a character description and a customization config.
 * Each subclass adds Read and Write methods that serialize its fields in a fixed order, so the two
 * methods must stay mirror images of each other.
 */
using UdpKit;
using TalviNix.Progression;

namespace TalviNix
{
    public class CharacterDescriptionToken : CharacterDescription, Bolt.IProtocolToken
    {
        public void Read(UdpPacket packet)
        {
            // Field order must match Write exactly: avatar, gadget, then ability flags.
            avatarId        = packet.ReadInt();
            gadgetId        = packet.ReadInt();
            abilityFlags    = packet.ReadInt();
        }

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(avatarId);
            packet.WriteInt(gadgetId);
            packet.WriteInt(abilityFlags);
        }
    }

    public class CustomizationConfigToken : CustomizationConfig, Bolt.IProtocolToken
    {
        public void Read(UdpPacket packet)
        {
            // The id list is length-prefixed: a count, then one int per id.
            int numOfIds = packet.ReadInt();
            // The bound keeps numOfIds * 32 from overflowing. Example: a count of 3 needs 96
            // readable, otherwise the config becomes an empty array, as it does for a negative
            // count.
            if (numOfIds < 0 || numOfIds > int.MaxValue / 32 || !packet.CanRead(numOfIds * 32))
            {
                elementIds = new int[0];
                return;
            }
            elementIds = new int[numOfIds];
            for (int i = 0; i < elementIds.Length; i++)
            {
                elementIds[i] = packet.ReadInt();
            }
        }

        public void Write(UdpPacket packet)
        {
            if (elementIds != null)
            {
                packet.WriteInt(elementIds.Length);
                for (int i = 0; i < elementIds.Length; i++)
                {
                    packet.WriteInt(elementIds[i]);
                }
            }
            else
            {
                // A null list is written as count 0, which Read turns into an empty array.
                packet.WriteInt(0);
            }
        }
    }
}
