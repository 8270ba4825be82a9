// Stand-in for the legacy UnityEngine.Networking.NetworkWriter: writes values into a byte buffer (a string as its UTF-8 byte count, 16 bits, then the bytes).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream _buffer = new MemoryStream();

        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= 32768) throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            Write((ushort)bytes.Length);
            _buffer.Write(bytes, 0, bytes.Length);
        }

        public void Write(ushort value)
        {
            _buffer.WriteByte((byte)(value & 0xFF));
            _buffer.WriteByte((byte)(value >> 8));
        }
    }
}
