// Stand-in for Unity's UnityEngine.SystemInfo: a fixed description of this machine.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "local-device-0001";
        public static string deviceName => Environment.MachineName;
    }
}
