// Stand-in for UdpKit.Platform.Photon's PhotonRegion: a Photon relay region, named by its code.
namespace UdpKit.Platform.Photon
{
    public class PhotonRegion
    {
        public enum Regions
        {
            US_WEST
        }

        public string Code { get; private set; }

        PhotonRegion(string code)
        {
            Code = code;
        }

        public static PhotonRegion GetRegion(Regions region)
        {
            switch (region)
            {
                case Regions.US_WEST:
                    return new PhotonRegion("usw");
            }
            return null;
        }

        /// <summary>Null for an empty code, which leaves the choice to the platform.</summary>
        public static PhotonRegion GetRegion(string code)
        {
            return string.IsNullOrEmpty(code) ? null : new PhotonRegion(code);
        }
    }
}
