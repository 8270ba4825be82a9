// Stand-in for UdpKit's UdpPacket: a growable byte buffer that tokens write themselves to and read themselves from.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UdpKit
{
    /// <summary>
    /// Values are written little-endian, one after the other, and read back in the same order;
    /// strings and prefixed arrays carry their byte length as an int in front.
    /// </summary>
    public class UdpPacket
    {
        byte[] _data;
        int _size;
        int _position;

        public UdpPacket()
        {
            _data = new byte[64];
        }

        /// <summary>A packet to read the given bytes from, starting at the first.</summary>
        internal UdpPacket(byte[] data)
        {
            _data = data ?? new byte[0];
            _size = _data.Length;
        }

        /// <summary>The bytes written so far.</summary>
        internal byte[] ToArray()
        {
            byte[] copy = new byte[_size];
            Buffer.BlockCopy(_data, 0, copy, 0, _size);
            return copy;
        }

        public bool CanRead(int bits)
        {
            return bits >= 0 && (long)_position * 8 + bits <= (long)_size * 8;
        }

        public void WriteByte(byte value) { _Reserve(1)[0] = value; }
        public byte ReadByte() { return _Take(1)[0]; }

        public void WriteBool(bool value) { WriteByte(value ? (byte)1 : (byte)0); }
        public bool ReadBool() { return ReadByte() != 0; }

        public void WriteShort(short value) { BinaryPrimitives.WriteInt16LittleEndian(_Reserve(2), value); }
        public short ReadShort() { return BinaryPrimitives.ReadInt16LittleEndian(_Take(2)); }

        public void WriteUShort(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(_Reserve(2), value); }
        public ushort ReadUShort() { return BinaryPrimitives.ReadUInt16LittleEndian(_Take(2)); }

        public void WriteInt(int value) { BinaryPrimitives.WriteInt32LittleEndian(_Reserve(4), value); }
        public int ReadInt() { return BinaryPrimitives.ReadInt32LittleEndian(_Take(4)); }

        public void WriteUInt(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(_Reserve(4), value); }
        public uint ReadUInt() { return BinaryPrimitives.ReadUInt32LittleEndian(_Take(4)); }

        public void WriteFloat(float value) { BinaryPrimitives.WriteSingleLittleEndian(_Reserve(4), value); }
        public float ReadFloat() { return BinaryPrimitives.ReadSingleLittleEndian(_Take(4)); }

        public void WriteString(string value) { WriteString(value, Encoding.UTF8); }
        public string ReadString() { return ReadString(Encoding.UTF8); }

        /// <summary>A null string is written as an empty one.</summary>
        public void WriteString(string value, Encoding encoding)
        {
            WriteByteArrayWithPrefix(encoding.GetBytes(value ?? ""));
        }

        public string ReadString(Encoding encoding)
        {
            return encoding.GetString(ReadByteArrayWithPrefix());
        }

        /// <summary>Writes the bytes alone; the reader must know how many to take.</summary>
        public void WriteByteArray(byte[] value)
        {
            if (value == null || value.Length == 0) return;
            value.CopyTo(_Reserve(value.Length));
        }

        public byte[] ReadByteArray(int length)
        {
            return _Take(length).ToArray();
        }

        /// <summary>A null array is written as an empty one.</summary>
        public void WriteByteArrayWithPrefix(byte[] value)
        {
            WriteInt(value == null ? 0 : value.Length);
            WriteByteArray(value);
        }

        public byte[] ReadByteArrayWithPrefix()
        {
            int length = ReadInt();
            if (length < 0)
            {
                throw new InvalidOperationException("UdpPacket: negative array length " + length);
            }
            return ReadByteArray(length);
        }

        Span<byte> _Reserve(int count)
        {
            if (_position + count > _data.Length)
            {
                Array.Resize(ref _data, Math.Max(_data.Length * 2, _position + count));
            }
            Span<byte> span = new Span<byte>(_data, _position, count);
            _position += count;
            if (_position > _size) _size = _position;
            return span;
        }

        ReadOnlySpan<byte> _Take(int count)
        {
            if (count < 0 || _position + count > _size)
            {
                throw new InvalidOperationException(string.Format("UdpPacket: cannot read {0} bytes at byte {1} of {2}", count, _position, _size));
            }
            ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(_data, _position, count);
            _position += count;
            return span;
        }
    }
}
