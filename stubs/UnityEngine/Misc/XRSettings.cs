// Stand-in for Unity's UnityEngine.XR.XRSettings: no headset is attached; it keeps the device asked for and whether XR is on.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }

        /// <summary>The device last asked for ("" for none).</summary>
        public static string loadedDeviceName { get; private set; } = "";

        public static void LoadDeviceByName(string deviceName) => loadedDeviceName = deviceName ?? "";
    }
}
