// Stand-in for Unity's UnityEngine.XR.XRSettings: no headset is attached; it keeps whether XR is on.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }

        /// <summary>No device loads: there is none.</summary>
        public static void LoadDeviceByName(string deviceName)
        {
        }
    }
}
