/*
 * Base class for the per-platform token managers that advertise hosted games and filter found
 * sessions. CreateHostToken fills a BSONProtocolToken with open state, game version, host name,
 * mode, slot counts, privacy and this platform's cross-play mask; subclasses add their platform
 * key on top. IsValidSession reads the same keys back from a PhotonSession's token and accepts the
 * session only if version, mode and platform all pass. Subclasses define GetPlatform and
 * _GetCrossPlatformFlags, and the mask serves both as the advertised value and as the local
 * acceptance list.
 */
using Bolt;
using Bolt.Utils;
using static TalviNix.PlatformNetwork;
using TalviNix.Inventory;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;

namespace TalviNix
{
    public abstract class PlatformTokenManager
    {
        public abstract HostTokenProperties.Platforms GetPlatform();

        /// <summary>
        /// Registers the token type that CreateHostToken returns and that IsValidSession expects.
        /// </summary>
        public virtual void RegisterTokens()
        {
            BoltNetwork.RegisterTokenClass<BSONProtocolToken>();
        }

        public virtual string GetUniqueId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// Sessions with no token, or a token of another type, are rejected before any key is read.
        /// The three checks then run in order and stop at the first failure.
        /// </summary>
        public virtual bool IsValidSession(PhotonSession session)
        {
            var token = session.GetProtocolToken();
            if (token == null)
                return false;

            var bsonToken = token as BSONProtocolToken;
            if (bsonToken == null)
                return false;

            return _VerifyGameVersion(bsonToken) && _VerifyMode(bsonToken) && _VerifyPlatform(bsonToken);
        }

        public virtual BSONProtocolToken CreateHostToken(
            bool isRoomOpen, int availableSlots, int maximumSlots, bool isCustom = false, bool isPrivate = false, bool lateJoinPossible = false)
        {
            var val = new BSONProtocolToken();

            val.AddProperty(HostTokenProperties.c_HostOpen, isRoomOpen);
            val.AddProperty(HostTokenProperties.c_HostGameVersion, PlatformManager.Instance.gameVersion);
            // With mimics enabled, the host name comes from the mimic moniker instead of the
            // user's own.
            val.AddProperty(HostTokenProperties.c_HostName, GameManagers.Mimics.MimicsEnabled
                ? GameManagers.Mimics.MimicHostMoniker
                : PlatformManager.Instance.Users.Moniker());

            var mode = GameManagers.ModeManager.GetSelectedModeInfo();
            // The mode id is only added when a mode is selected. A token without it fails
            // _VerifyMode on every client.
            if (mode)
            {
                val.AddProperty(HostTokenProperties.c_HostModeId, mode.id);
            }

            val.AddProperty(HostTokenProperties.c_HostAvailableSlots, availableSlots);
            val.AddProperty(HostTokenProperties.c_HostMaxSlots, maximumSlots);
            val.AddProperty(HostTokenProperties.c_HostCustom, isCustom);
            val.AddProperty(HostTokenProperties.c_HostPrivate, isPrivate);
            val.AddProperty(HostTokenProperties.c_LateJoinPossible, lateJoinPossible);

            // The mask this manager uses locally to accept sessions is the same one joiners see as
            // the host's accepted platforms.
            int crossPlatformFlags = this._GetCrossPlatformFlags();
            val.AddProperty(HostTokenProperties.c_HostCrossPlatform, crossPlatformFlags);

            return val;
        }

        /// <summary>
        /// Defaults report no lobby and no friendship; none of the subclasses shown override them.
        /// </summary>
        public virtual Lobby GetHostLobby(PhotonSession hostSession)
        {
            return null;
        }

        public virtual bool IsHostLobby(PhotonSession hostSession, Lobby lobby)
        {
            return false;
        }

        public virtual bool IsHostFriend(PhotonSession hostSession)
        {
            return false;
        }

        public virtual bool IsPrivate(PhotonSession hostSession)
        {
            var token = hostSession.GetProtocolToken();
            if (token == null)
                return false;

            var bsonToken = token as BSONProtocolToken;
            if (bsonToken == null)
                return false;

            // A missing private key counts as public.
            return bsonToken.HasKey(HostTokenProperties.c_HostPrivate) && (bool)bsonToken.bson[HostTokenProperties.c_HostPrivate];
        }

        protected virtual bool _VerifyGameVersion(BSONProtocolToken sessionToken)
        {
            int gameVersion;
            // A token without a version is rejected. Otherwise versions must be exactly equal, so
            // any change to gameVersion separates old builds from new ones.
            if (sessionToken.HasKey(HostTokenProperties.c_HostGameVersion))
            {
                gameVersion = (int)sessionToken.bson[HostTokenProperties.c_HostGameVersion];
            }
            else
            {
                return false;
            }

            return gameVersion == PlatformManager.Instance.gameVersion;
        }

        protected virtual bool _VerifyMode(BSONProtocolToken sessionToken)
        {
            int modeId = -1;
            if (sessionToken.HasKey(HostTokenProperties.c_HostModeId))
            {
                modeId = (int)sessionToken.bson[HostTokenProperties.c_HostModeId];
            }
            else
            {
                return false;
            }

            // The mode id must name a GameModeInfo in the local inventory database, so hosts using
            // a mode this client lacks are filtered out.
            return GameManagers.Inventory.Database.GetItemInfo<GameModeInfo>(modeId) != null;
        }

        protected virtual bool _VerifyPlatform(BSONProtocolToken sessionToken)
        {
            // Tokens without a platform key are rejected, which includes tokens built by the base
            // alone.
            if (sessionToken.HasKey(HostTokenProperties.c_HostPlatform))
            {
                var sessionPlatform = (HostTokenProperties.Platforms)((int)sessionToken.bson[HostTokenProperties.c_HostPlatform]);

                if (sessionPlatform == GetPlatform())
                    return true;    // short circuit for the same-platform scenario

                // If the host sent no mask, this defaults to the client's own bit. The first test
                // in _IsCrossPlayAccepted then passes, and only the local mask decides.
                int clientCrossPlatformFlags = (1 << (int)GetPlatform());
                if (sessionToken.HasKey(HostTokenProperties.c_HostCrossPlatform))
                {
                    clientCrossPlatformFlags = (int)sessionToken.bson[HostTokenProperties.c_HostCrossPlatform];
                }

                // Example: a Switch client sees a PC_DMM host. The DMM mask holds the
                // Nintendo_Switch bit and the Switch mask holds the PC_DMM bit, so the session is
                // accepted.
                return _IsCrossPlayAccepted(clientCrossPlatformFlags, sessionPlatform);
            }

            return false;
        }

        /// <summary>
        /// A default mask of zero admits no other platform.
        /// </summary>
        protected virtual int _GetCrossPlatformFlags()
        {
            return 0;
        }

        private bool _IsCrossPlayAccepted(int sessionCrossPlatformFlags, HostTokenProperties.Platforms sessionPlatform)
        {
            int hostCrossFlags = this._GetCrossPlatformFlags();

            // Acceptance is mutual: the session's mask must include this platform, and this
            // platform's mask must include the session's.
            return (sessionCrossPlatformFlags & (1 << (int)this.GetPlatform())) != 0
                && (hostCrossFlags & (1 << (int)sessionPlatform)) != 0;
        }
    }
}
