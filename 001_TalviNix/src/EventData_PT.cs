/*
 * Protocol tokens that carry game event payloads over Bolt: each writes its fields into a
 * UdpPacket and reads them back in the same order. Each class pairs with one event data type. Its
 * static Create wraps an IEventData, Write serializes the fields, and Read builds a fresh data
 * object from the packet. The packet has no field tags, so Read must consume exactly the bytes
 * Write produced, in the same sequence; changing one side alone shifts every later value.
 * Variable-length arrays are sent as a one-byte count followed by the elements.
 */
using Bolt;
using Bolt.Utils;
using UdpKit;
using UnityEngine;





namespace TalviNix
{
    /// <summary>
    /// Sends one Vector3. Read and Write both go through BoltUtils, so the two sides agree on its
    /// encoding.
    /// </summary>
    public class Vector3EventData_PT : EventDataProtocolToken<Vector3EventData>
    {

        /// <summary>
        /// The as cast yields null when eventData is of another type, leaving data null. Callers
        /// must pass the matching event type, and the same holds for every Create below.
        /// </summary>
        public static IProtocolToken Create(IEventData eventData)
        {
            return new Vector3EventData_PT { data = eventData as Vector3EventData };
        }

        public override void Read(UdpPacket p)
        {
            data = new Vector3EventData(BoltUtils.ReadVector3(p));
        }

        public override void Write(UdpPacket p)
        {
            BoltUtils.WriteVector3(p, data.value);
        }
    }



    public class IntArrayEventData_PT : EventDataProtocolToken<IntArrayEventData>
    {
        

        public static IProtocolToken Create(IEventData eventData)
        {
            return new IntArrayEventData_PT { data = eventData as IntArrayEventData };
        }

        public override void Read(UdpPacket p)
        {

            // The count is one byte, so Read recovers at most 255 entries. The loop fills values
            // by index up to count, so it relies on the constructor sizing values to count.
            int count = p.ReadByte();

            this.data = new IntArrayEventData(count);

            for (int i = 0; i < count; i++)
            {
                this.data.values[i] = p.ReadInt();
            }
        }

        public override void Write(UdpPacket p)
        {
            // Write the count
            p.WriteByte((byte)(this.data.values != null ? this.data.values.Length : 0));

            // Write all the ints
            if (this.data.values != null)
            {
                for (int i = 0; i < this.data.values.Length; i++)
                {
                    p.WriteInt(this.data.values[i]);
                }
            }

        }
    }

    /// <summary>
    /// Two fields: the state enum narrowed to one byte, then the resync flag.
    /// </summary>
    public class AvatarStateEventData_PT : EventDataProtocolToken<AvatarStateEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarStateEventData_PT { data = eventData as AvatarStateEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new AvatarStateEventData();

            // Write narrows the enum to a byte, so only state values 0 to 255 round-trip.
            this.data.state = (AvatarState.State)p.ReadByte();
            this.data.resyncState = p.ReadBool();          
        }

        public override void Write(UdpPacket p)
        {         
            p.WriteByte((byte)this.data.state);
            p.WriteBool(this.data.resyncState);
        }
    }

    public class AvatarResourceEventData_PT : EventDataProtocolToken<AvatarResourceEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarResourceEventData_PT { data = eventData as AvatarResourceEventData };
        }

        public override void Read(UdpPacket p)
        {
            // Wire layout is resource byte, value float, max float, then the increasing flag, in
            // the same order as Write.
            this.data = new AvatarResourceEventData();

            this.data.resource = (AvatarState.Resource)p.ReadByte();
            this.data.value = p.ReadFloat();
            this.data.maxValue = p.ReadFloat();
            this.data.increasingValue = p.ReadBool();
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.resource);
            p.WriteFloat(this.data.value);
            p.WriteFloat(this.data.maxValue);
            p.WriteBool(this.data.increasingValue);
        }
    }

    /// <summary>
    /// Layout is the state event id as one byte, then the result bool.
    /// </summary>
    public class AvatarStateResultEventData_PT : EventDataProtocolToken<AvatarStateResultEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarStateResultEventData_PT { data = eventData as AvatarStateResultEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new AvatarStateResultEventData();

            this.data.eventId = (AvatarState.StateEvents)p.ReadByte();
            this.data.result = p.ReadBool();
        }

        public override void Write(UdpPacket p)
        {           
            p.WriteByte((byte)this.data.eventId);
            p.WriteBool(this.data.result);
        }
    }

    /// <summary>
    /// Both ids travel as single bytes because Write narrows them, so only values 0 to 255 survive
    /// the round trip.
    /// </summary>
    public class ModifierOperationEventData_PT : EventDataProtocolToken<ModifierStack.OperationEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new ModifierOperationEventData_PT { data = eventData as ModifierStack.OperationEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new ModifierStack.OperationEventData();
            this.data.ModifierId = p.ReadByte();
            this.data.OpCommand = p.ReadByte();
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.ModifierId);
            p.WriteByte((byte)this.data.OpCommand);
        }
    }

    /// <summary>
    /// Same two bytes as ModifierOperationEventData_PT, plus the command id as a third byte.
    /// </summary>
    public class ModifierCommandEventData_PT : EventDataProtocolToken<Modifier.CommandEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new ModifierCommandEventData_PT { data = eventData as Modifier.CommandEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new Modifier.CommandEventData();
            this.data.ModifierId = p.ReadByte();
            this.data.OpCommand = p.ReadByte();
            this.data.modifierCommandId = p.ReadByte();
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.ModifierId);
            p.WriteByte((byte)this.data.OpCommand);
            p.WriteByte((byte)this.data.modifierCommandId);
        }
    }

    /// <summary>
    /// Starts with the same three bytes as ModifierCommandEventData_PT, then a ushort damage and a
    /// byte-counted list of ushort ids.
    /// </summary>
    public class DebuffDamageModifierCommandData_PT : EventDataProtocolToken<Modifier.DamageModifierCommandData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new DebuffDamageModifierCommandData_PT { data = eventData as Modifier.DamageModifierCommandData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new Modifier.DamageModifierCommandData();

            // Read all the normal data first
            this.data.ModifierId = p.ReadByte();
            this.data.OpCommand = p.ReadByte();
            this.data.modifierCommandId = p.ReadByte();

            // Read the additional data
            this.data.damage = p.ReadUShort();
            // Example: damage 40 with ids {3, 9} arrives as the three id bytes, ushort 40, count
            // byte 2, then ushorts 3 and 9.
            int numIds = p.ReadByte();
            // The array is allocated even for a zero count, so Read yields an empty array, never
            // null.
            this.data.relevantIds = new ushort[numIds];

            for (int i = 0; i < numIds; i++)
            {
                this.data.relevantIds[i] = p.ReadUShort();
            }
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.ModifierId);
            p.WriteByte((byte)this.data.OpCommand);
            p.WriteByte((byte)this.data.modifierCommandId);

            p.WriteUShort(this.data.damage);

            // A null id list is sent as count 0, which Read turns into an empty array.
            if (this.data.relevantIds != null)
            {
                p.WriteByte((byte)this.data.relevantIds.Length);
                for (int i = 0; i < this.data.relevantIds.Length; i++)
                {
                    p.WriteUShort(this.data.relevantIds[i]);
                }
            }
            else
            {
                p.WriteByte(0);
            }
        }
    }

    public class AvatarItemEffectEventData_PT : EventDataProtocolToken<AvatarItemEffect.EventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarItemEffectEventData_PT { data = eventData as AvatarItemEffect.EventData };
        }

        public override void Read(UdpPacket p)
        {

            // Both counts come before either list, so Read can size the arrays before reading
            // elements. Ids are one byte each and data entries are floats. Example: ids {5, 7} and
            // data {1.5} go out as bytes 2, 1, 5, 7, then float 1.5.
            int numIds = p.ReadByte();
            int numData = p.ReadByte();

            // The loops below fill ids and data by index, so they rely on the constructor
            // allocating arrays of exactly these two lengths.
            this.data = new AvatarItemEffect.EventData(numIds, numData);

            for (int i = 0; i < numIds; i++)
            {
                this.data.ids[i] = p.ReadByte();
            }

            for (int i = 0; i < numData; i++)
            {
                this.data.data[i] = p.ReadFloat();
            }
        }

        public override void Write(UdpPacket p)
        {
            // Null arrays are counted as zero, so the reader skips that list entirely.
            p.WriteByte((byte)(this.data.ids != null ? this.data.ids.Length : 0));
            p.WriteByte((byte)(this.data.data != null ? this.data.data.Length : 0));

            if (this.data.ids != null)
            {
                for (int i = 0; i < this.data.ids.Length; i++)
                {
                    p.WriteByte((byte)this.data.ids[i]);
                }
            }

            if (this.data.data != null)
            {
                for (int i = 0; i < this.data.data.Length; i++)
                {
                    p.WriteFloat(this.data.data[i]);
                }
            }

        }
    }

    public class AvatarItemCommandEventData_PT : EventDataProtocolToken<AvatarItem.EffectCommandEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarItemCommandEventData_PT { data = eventData as AvatarItem.EffectCommandEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new AvatarItem.EffectCommandEventData();
            this.data.commandId = p.ReadByte();
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.commandId);
        }

    }

    /// <summary>
    /// Same layout as AvatarItemEffectEventData_PT, preceded by one byte of command id.
    /// </summary>
    public class AvatarItemParamsEventData_PT : EventDataProtocolToken<AvatarItem.EffectParamsEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new AvatarItemParamsEventData_PT { data = eventData as AvatarItem.EffectParamsEventData };
        }

        public override void Read(UdpPacket p)
        {
            // commandId is read as a byte, so only 0 to 255 round-trip, even though the local is a
            // ushort.
            ushort commandId = p.ReadByte();
            int numIds = p.ReadByte();
            int numData = p.ReadByte();

            this.data = new AvatarItem.EffectParamsEventData(numIds, numData);
            // Set after construction because the constructor takes only the two counts.
            this.data.commandId = commandId;

            for (int i = 0; i < numIds; i++)
            {
                this.data.ids[i] = p.ReadByte();
            }

            for (int i = 0; i < numData; i++)
            {
                this.data.data[i] = p.ReadFloat();
            }
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.commandId);
            p.WriteByte((byte)(this.data.ids != null ? this.data.ids.Length : 0));
            p.WriteByte((byte)(this.data.data != null ? this.data.data.Length : 0));

            if (this.data.ids != null)
            {
                for (int i = 0; i < this.data.ids.Length; i++)
                {
                    p.WriteByte((byte)this.data.ids[i]);
                }
            }

            if (this.data.data != null)
            {
                for (int i = 0; i < this.data.data.Length; i++)
                {
                    p.WriteFloat(this.data.data[i]);
                }
            }

        }
    }

    /// <summary>
    /// Encodes an optional owner, up to two vector lists and two optional blocks. A single flags
    /// byte tells Read which parts follow.
    /// </summary>
    public class PlayFxData_PT : EventDataProtocolToken<GameFxManager.PlayFxData>
    {
        /// <summary>
        /// Marks an absent owner; when Read sees this byte, no local id byte follows.
        /// </summary>
        private const byte c_InvalidId = 255;
        /// <summary>
        /// Bits 0 to 2 of the flags byte hold the Vector3 count, 0 to 7.
        /// </summary>
        private const byte c_DataMask = 7;
        /// <summary>
        /// Bits 3 to 5 hold the Vector2 count, shifted down by 3 on read.
        /// </summary>
        private const byte c_Data2Mask = 56;
        /// <summary>
        /// Bit 7 signals that a damage type byte and a damage short follow the vectors.
        /// </summary>
        private const byte c_DmgDataMask = 128;
        /// <summary>
        /// Bit 6 signals that an int target id follows last.
        /// </summary>
        private const byte c_TargetIdMask = 64;

        public static IProtocolToken Create(IEventData eventData)
        {
            return new PlayFxData_PT { data = eventData as GameFxManager.PlayFxData };
        }

        public override void Read(UdpPacket p)
        {
            EntityId id = EntityId.Invalid;

            // The owner travels as group id and local id rather than as an EntityId, and is
            // resolved against local player entities. If no entity matches, id stays Invalid.
            int groupId = p.ReadByte();
            if (groupId != c_InvalidId)
            {
                int localId = p.ReadByte();
                PlayerEntity owner = PlayerEntity.GetPlayerEntity(groupId, localId);
                if (owner != null)
                    id = owner.Id;
            }

            // Example: flags 138 is 128 + 8 + 2. That gives two Vector3 values, one Vector2 (8 >>
            // 3), damage data present and no target id, so targetId stays -1.
            byte b = p.ReadByte();

            Vector3[] vectorArray = null;
            int arrayLength;
            int index;
            int j;

            arrayLength = b & c_DataMask;

            if (arrayLength != 0)
            {
                vectorArray = new Vector3[arrayLength];
                for (index = 0; index < arrayLength; ++index)
                {
                    vectorArray[index] = p.ReadVector3();
                }
            }

            arrayLength = (b & c_Data2Mask) >> 3;
            Vector2[] vector2Array = null;

            if (arrayLength != 0)
            {
                vector2Array = new Vector2[arrayLength];
                for (j = 0; j < arrayLength; ++j)
                {
                    vector2Array[j] = p.ReadVector2();
                }
            }

            GameFxManager.DamageFxData damageFxData = null;
            // Damage type is one byte and damage a short, in the order Write sends them.
            if ((b & c_DmgDataMask) != 0)
            {
                damageFxData = new GameFxManager.DamageFxData();
                damageFxData.dmgType = p.ReadByte();
                damageFxData.damage = p.ReadShort();
            }

            // -1 means no target; Write omits the field and leaves bit 6 clear for it.
            int targetId = -1;
            if ((b & c_TargetIdMask) != 0)
            {
                targetId = p.ReadInt();
            }

            this.data = new GameFxManager.PlayFxData(id, vectorArray, vector2Array, damageFxData, targetId);
        }

        public override void Write(UdpPacket p)
        {
            // The owner is written as two bytes only when the entity, its character and its
            // RoomPlayer can all be found. Otherwise the single marker byte is sent and Read skips
            // the local id.
            if (this.data.owner != EntityId.Invalid)
            {
                PlayerEntity owner = PlayerEntity.GetPlayerEntity(this.data.owner);
                if (owner && owner.character != null && owner.character.RoomPlayer != null)
                {
                    p.WriteByte((byte)owner.character.RoomPlayer.GroupId);
                    p.WriteByte((byte)owner.character.RoomPlayer.Description.localId);
                }
                else
                    p.WriteByte(c_InvalidId);
            }
            else
                p.WriteByte(c_InvalidId);

            // The flags byte must be complete before any payload is written, because Read decides
            // from it how many values to read.
            byte b = 0;
            if (this.data.data != null)
            {
                b |= (byte)this.data.data.Length;
            }
            if (this.data.data2 != null)
            {
                // The Vector2 count is shifted into bits 3 to 5 and masked, so only the low three
                // bits of the length are kept.
                b |= ((byte)(this.data.data2.Length << 3 & c_Data2Mask));
            }
            if (this.data.dmgData != null)
            {
                b |= c_DmgDataMask;
            }
            if (this.data.targetId != -1)
            {
                b |= c_TargetIdMask;
            }

            p.WriteByte(b);

            // Payload order must stay Vector3 list, Vector2 list, damage block, target id, to
            // match Read.
            if (this.data.data != null)
            {
                for (int i = 0; i < this.data.data.Length; ++i)
                {
                    p.WriteVector3(this.data.data[i]);
                }
            }
            if (this.data.data2 != null)
            {
                for (int j = 0; j < this.data.data2.Length; j++)
                {
                    p.WriteVector2(this.data.data2[j]);
                }
            }
            if (this.data.dmgData != null)
            {
                p.WriteByte((byte)this.data.dmgData.dmgType);
                // damage is narrowed to a short, so only values in the short range round-trip.
                p.WriteShort((short)this.data.dmgData.damage);
            }
            if (this.data.targetId != -1)
            {
                p.WriteInt(this.data.targetId);
            }
        }
    }

    public class StopFxData_PT : EventDataProtocolToken<GameFxManager.StopFxData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new StopFxData_PT { data = eventData as GameFxManager.StopFxData };
        }

        public override void Read(UdpPacket p)
        {
            // A zero count produces StopFxData(null), so an empty array sent by Write arrives as
            // null, the same as a null one.
            int count = p.ReadByte();
            if (count != 0)
            {
                var v = new Vector3[count];
                for (int i = 0; i < count; ++i)
                {
                    v[i] = p.ReadVector3();
                }
                this.data = new GameFxManager.StopFxData(v);
            }
            else
                this.data = new GameFxManager.StopFxData(null);
        }

        public override void Write(UdpPacket p)
        {
            if (this.data.data != null)
            {
                p.WriteByte((byte)this.data.data.Length);
                for (int i = 0; i < this.data.data.Length; ++i)
                {
                    p.WriteVector3(this.data.data[i]);
                }
            }
            else
                p.WriteByte(0);
        }
    }

    public class CommandFxData_PT : EventDataProtocolToken<GameFxManager.CommandFxData>
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            return new CommandFxData_PT { data = eventData as GameFxManager.CommandFxData };
        }

        public override void Read(UdpPacket p)
        {
            // C# evaluates arguments left to right, so the first byte becomes the first
            // constructor argument. This matches Write's order of commandId, then commandData.
            this.data = new GameFxManager.CommandFxData(p.ReadByte(), p.ReadByte());
        }

        public override void Write(UdpPacket p)
        {
            p.WriteByte((byte)this.data.commandId);
            p.WriteByte((byte)this.data.commandData);
        }
    }

    /// <summary>
    /// Layout is direction vector, throw time float, then the flag that disables damage receivers.
    /// </summary>
    public class HeroBehaviour_MegaDamage_PT : EventDataProtocolToken<HeroBehaviour_MegaDamage.EventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new HeroBehaviour_MegaDamage_PT { data = eventData as HeroBehaviour_MegaDamage.EventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new HeroBehaviour_MegaDamage.EventData();

            this.data.direction = BoltUtils.ReadVector3(p);
            this.data.throwTime = p.ReadFloat();
            this.data.disableDamageReceivers = p.ReadBool();
        }

        public override void Write(UdpPacket p)
        {
            BoltUtils.WriteVector3(p, this.data.direction);
            p.WriteFloat(this.data.throwTime);
            p.WriteBool(this.data.disableDamageReceivers);
        }
    }

    /// <summary>
    /// Origin, then destination, each through the BoltUtils Vector3 helpers.
    /// </summary>
    public class HeroBehaviour_Teleport_PT : EventDataProtocolToken<HeroBehaviour_Teleport.EventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new HeroBehaviour_Teleport_PT { data = eventData as HeroBehaviour_Teleport.EventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new HeroBehaviour_Teleport.EventData();

            this.data.origin = BoltUtils.ReadVector3(p);
            this.data.destination = BoltUtils.ReadVector3(p);
        }

        public override void Write(UdpPacket p)
        {
            BoltUtils.WriteVector3(p, this.data.origin);
            BoltUtils.WriteVector3(p, this.data.destination);
        }
    }

    /// <summary>
    /// Target position, then a float time.
    /// </summary>
    public class HeroBehaviour_Translate_PT : EventDataProtocolToken<HeroBehaviour_Translate.EventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new HeroBehaviour_Translate_PT { data = eventData as HeroBehaviour_Translate.EventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new HeroBehaviour_Translate.EventData();

            this.data.pos = BoltUtils.ReadVector3(p);
            this.data.time = p.ReadFloat();
        }

        public override void Write(UdpPacket p)
        {
            BoltUtils.WriteVector3(p, this.data.pos);
            p.WriteFloat(this.data.time);
        }
    }

    /// <summary>
    /// Same layout as HeroBehaviour_Teleport_PT: origin, then destination.
    /// </summary>
    public class BossBehaviour_Teleport_PT : EventDataProtocolToken<BossBehaviour_Teleport.EventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new BossBehaviour_Teleport_PT { data = eventData as BossBehaviour_Teleport.EventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new BossBehaviour_Teleport.EventData();

            this.data.origin = BoltUtils.ReadVector3(p);
            this.data.destination = BoltUtils.ReadVector3(p);
        }

        public override void Write(UdpPacket p)
        {
            BoltUtils.WriteVector3(p, this.data.origin);
            BoltUtils.WriteVector3(p, this.data.destination);
        }
    }

    /// <summary>
    /// The player is sent as two shorts, group id and local id, and is looked up again in the local
    /// room on Read.
    /// </summary>
    public class LevelUpEventData_PT : EventDataProtocolToken<Events.LevelUpEventData>
    {

        public static IProtocolToken Create(IEventData eventData)
        {
            return new LevelUpEventData_PT { data = eventData as Events.LevelUpEventData };
        }

        public override void Read(UdpPacket p)
        {
            this.data = new Events.LevelUpEventData();

            // When there is no room, Read consumes none of the packet and leaves data with its
            // defaults, so the player and level fields stay unset.
            if (GameManagers.Room != null)
            {
                int groupId = p.ReadShort();
                int localId = p.ReadShort();

                // Both ids must match; the result depends on which players the local room
                // currently holds.
                this.data.player = GameManagers.Room.FindPlayer(pl => pl.GroupId == groupId && pl.Description.localId == localId);

                this.data.levelUpConditionId = p.ReadUShort();
                this.data.levelUpConditionLevel = p.ReadShort();

                this.data.resyncEvent = p.ReadBool();
            }
        }

        /// <summary>
        /// Write needs data.player set, since it reads the player's group and local ids first.
        /// </summary>
        public override void Write(UdpPacket p)
        {
            p.WriteShort((short)this.data.player.GroupId);
            p.WriteShort((short)this.data.player.Description.localId);

            p.WriteUShort(this.data.levelUpConditionId);
            p.WriteShort(this.data.levelUpConditionLevel);

            p.WriteBool(this.data.resyncEvent);
        }
    }

    public class BossUpgradeEventData_PT : EventDataProtocolToken<BossUpgradeEventData> 
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            return new BossUpgradeEventData_PT { data = eventData as BossUpgradeEventData };
        }

        public override void Read(UdpPacket p)
        {
            // Argument evaluation is left to right, so the first bool is value and the second is
            // silentUpgrade, matching Write.
            this.data = new BossUpgradeEventData(p.ReadBool(), p.ReadBool());
        }

        public override void Write(UdpPacket p)
        {
            p.WriteBool(data.value);
            p.WriteBool(data.silentUpgrade);
        }
    }

}
