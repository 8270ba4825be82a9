/*
 * PlayStation 4 token manager. It reports Playstation_4, stamps it into host tokens built by the
 * base, and accepts no cross-platform sessions.
 */
using Bolt;
using PlayFab.ClientModels;
using TalviNix;
using TalviNix.Inventory;
using UdpKit;

namespace TalviNix
{
    public class PS4TokenManager : PlatformTokenManager
	{
        public override HostTokenProperties.Platforms GetPlatform()
        {
            return HostTokenProperties.Platforms.Playstation_4;
        }

        /// <summary>
        /// Returns a fixed string instead of the base device identifier, so every PS4 reports the
        /// same id.
        /// </summary>
        public override string GetUniqueId()
        {
            return System.Guid.Empty.ToString();
        }

        public override BSONProtocolToken CreateHostToken(bool isRoomOpen, int availableSlots, int maximumSlots, bool isCustom = false, bool isPrivate = false, bool lateJoinPossible = false)
        {
            var response = base.CreateHostToken(isRoomOpen, availableSlots, maximumSlots, isCustom, isPrivate, lateJoinPossible);

            response.AddProperty(HostTokenProperties.c_HostPlatform, (int)HostTokenProperties.Platforms.Playstation_4);

            return response;
        }

        /// <summary>
        /// A zero mask makes _IsCrossPlayAccepted fail on both ends. PS4 therefore only matches
        /// other PS4 sessions, through the same-platform check in _VerifyPlatform.
        /// </summary>
        protected override int _GetCrossPlatformFlags()
        {
            // PS4 is set to just have the default setting... for now...
            return 0;
        }
    }
}
