// Stand-in for the legacy UnityEngine.Networking.NetworkReader: no connection gives it data, so it holds none.
using System;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        public string ReadString() => throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: the reader holds no data");
    }
}
