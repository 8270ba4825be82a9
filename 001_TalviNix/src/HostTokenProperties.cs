/*
 * Holds the shared key names for host session token properties, and the list of platforms a host
 * can report.
 */
namespace TalviNix 
{
    public class HostTokenProperties
    {
        /// <summary>
        /// Ordinals matter: the platform is stored as its int value, and cross-platform masks use
        /// each ordinal as a bit position, so reordering members changes what peers read.
        /// </summary>
        public enum Platforms
        {
            PC_Steam,
            Nintendo_Switch,
            XBOX_One,
            Playstation_4,
            PC_ValdeTro,
            PC_DMM
        }


        public static string c_HostOpen = "open";
        public static string c_HostBuildId = "bId";
        public static string c_HostGameVersion = "gVr";
        public static string c_HostName = "host";
        public static string c_HostMode = "mode";
        public static string c_HostModeId = "mId";
        public static string c_HostAvailableSlots = "aSlts";
        public static string c_HostMaxSlots = "mSlts";
        public static string c_HostPrivate = "prv";
        public static string c_HostCustom = "cstm";
        public static string c_HostPlatform = "pltfm";
        public static string c_LateJoinPossible = "lJoin";
        public static string c_HostCrossPlatform = "xplt";
    }

}
