using Bolt;
using PlayFab.ClientModels;
using PlatformNetwork;
using TalviNix;
using TalviNix.Inventory;
using UdpKit;

namespace TalviNix
{
    /// <summary>
    /// Hosts advertise the PC_ValdeTro platform and accept PC, Switch, Xbox One, PS4 and DMM.
    /// </summary>
    public class ValdeTroTokenManager : PlatformTokenManager
	{
        public override HostTokenProperties.Platforms GetPlatform()
        {
            return HostTokenProperties.Platforms.PC_ValdeTro;
        }

        public override BSONProtocolToken CreateHostToken(bool isRoomOpen, int availableSlots, int maximumSlots, bool isCustom = false, bool isPrivate = false, bool lateJoinPossible = false)
        {
            var response = base.CreateHostToken(isRoomOpen, availableSlots, maximumSlots, isCustom, isPrivate, lateJoinPossible);

            // Added after the base properties, so it overrides any platform set there.
            response.AddProperty(HostTokenProperties.c_HostPlatform, (int)HostTokenProperties.Platforms.PC_ValdeTro);

            return response;
        }

        protected override int _GetCrossPlatformFlags()
        {
            /// cross play with PC, Switch, XB1, PS4 and DMM
            return (1 << (int)HostTokenProperties.Platforms.PC_Steam) |
                (1 << (int)HostTokenProperties.Platforms.Nintendo_Switch) |
                (1 << (int)HostTokenProperties.Platforms.XBOX_One) |
                (1 << (int)HostTokenProperties.Platforms.Playstation_4) |
                (1 << (int)HostTokenProperties.Platforms.PC_DMM);
        }
    }
}
