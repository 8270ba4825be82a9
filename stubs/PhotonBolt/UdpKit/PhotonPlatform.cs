// Stand-in for UdpKit.Platform's PhotonPlatform: the Photon relay transport and the region it connects to.
using UdpKit.Platform.Photon;

namespace UdpKit.Platform
{
    public class PhotonPlatform : UdpPlatform
    {
        public PhotonPlatformConfig PhotonConfig { get; private set; }

        public PhotonPlatform(PhotonPlatformConfig config)
        {
            PhotonConfig = config ?? new PhotonPlatformConfig();
        }

        /// <summary>
        /// With no region set, the platform connects to its best region; with no network to ping
        /// here, that is always the same one.
        /// </summary>
        internal override void OnStart()
        {
            if (PhotonConfig.Region == null)
            {
                PhotonConfig.Region = PhotonRegion.GetRegion(PhotonRegion.Regions.US_WEST);
            }
        }
    }
}
