// Stand-in for UdpKit.Platform.Photon's PhotonPlatformConfig: the settings of the Photon transport.
namespace UdpKit.Platform.Photon
{
    public class PhotonPlatformConfig
    {
        /// <summary>Null lets the platform pick the region when Bolt starts.</summary>
        public PhotonRegion Region { get; set; }
    }
}
