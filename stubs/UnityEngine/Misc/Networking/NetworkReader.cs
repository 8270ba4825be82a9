// Stand-in for the legacy UnityEngine.Networking.NetworkReader: reads back what NetworkWriter wrote.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly byte[] _data;
        private int _position;

        public ushort ReadUInt16()
        {
            Need(2);
            ushort value = (ushort)(_data[_position] | (_data[_position + 1] << 8));
            _position += 2;
            return value;
        }

        public string ReadString()
        {
            int count = ReadUInt16();
            if (count == 0) return "";
            Need(count);
            string s = Encoding.UTF8.GetString(_data, _position, count);
            _position += count;
            return s;
        }

        private void Need(int count)
        {
            if (_position + count > _data.Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + ToString());
        }

        public override string ToString() => "NetBuf sz:" + _data.Length + " pos:" + _position;
    }
}
