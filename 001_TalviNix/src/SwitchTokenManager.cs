using Bolt;
using PlayFab.ClientModels;
using PlatformNetwork;
using TalviNix;
using TalviNix.Inventory;
using UdpKit;

namespace TalviNix
{
    /// <summary>
    /// Hosts advertise Nintendo_Switch and accept PC, DMM, ValdeTro, Xbox One and PS4.
    /// </summary>
    public class SwitchTokenManager : PlatformTokenManager
	{
        public override HostTokenProperties.Platforms GetPlatform()
        {
            return HostTokenProperties.Platforms.Nintendo_Switch;
        }

        public override string GetUniqueId()
        {
            // Returns the same all-zero Guid string on every device instead of a device
            // identifier.
            return System.Guid.Empty.ToString();
        }

        public override BSONProtocolToken CreateHostToken(bool isRoomOpen, int availableSlots, int maximumSlots, bool isCustom = false, bool isPrivate = false, bool lateJoinPossible = false)
        {
            var response = base.CreateHostToken(isRoomOpen, availableSlots, maximumSlots, isCustom, isPrivate, lateJoinPossible);

            response.AddProperty(HostTokenProperties.c_HostPlatform, (int)HostTokenProperties.Platforms.Nintendo_Switch);

            return response;
        }

        protected override int _GetCrossPlatformFlags()
        {
            /// Switch cross play with PC, XB1 and PS4
            return (1 << (int)HostTokenProperties.Platforms.PC_Steam) |
                (1 << (int)HostTokenProperties.Platforms.PC_DMM) |
                (1 << (int)HostTokenProperties.Platforms.PC_ValdeTro) |
                (1 << (int)HostTokenProperties.Platforms.XBOX_One) |
                (1 << (int)HostTokenProperties.Platforms.Playstation_4);
        }
    }
}
