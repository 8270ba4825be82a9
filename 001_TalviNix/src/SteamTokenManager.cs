/*
 * Supplies the Steam-specific parts of host session tokens. CreateHostToken extends the base token
 * with the platform id, the host user's Steam id and the active lobby id. The other methods read
 * those same keys back from a remote PhotonSession's BSON token to rebuild the lobby, match it
 * against a given lobby, or check whether the host is a friend. The cross-platform mask sets a bit
 * for every platform except PC_Steam.
 */
using Bolt;
using Bolt.Matchmaking;
using Bolt.Utils;
using Rewired;
using UdpKit;
using UdpKit.Platform;
using UdpKit.Platform.Photon;
using UnityEngine;
using PlatformUsers = TalviNix.PlatformUsers;
using PlatformNetwork = TalviNix.PlatformNetwork;
using SteamNetwork = TalviNix.SteamNetwork;
using SteamUsers = TalviNix.SteamUsers;
using TalviNix.Serialization;

namespace TalviNix
{
    public class SteamTokenManager : PlatformTokenManager
    {
        /// <summary>
        /// Token keys for the host's own Steam id and its lobby id; the readers below look up these
        /// same constants.
        /// </summary>
        public static string c_HostSteamId = "uId";
        public static string c_HostLobbyId = "lbyId";

        public override HostTokenProperties.Platforms GetPlatform()
        {
            return HostTokenProperties.Platforms.PC_Steam;
        }

        public override BSONProtocolToken CreateHostToken(
            bool isRoomOpen,
            int availableSlots,
            int maximumSlots,
            bool isCustom = false,
            bool isPrivate = false,
            bool lateJoinPossible = false)
        {
            BSONProtocolToken token = base.CreateHostToken(isRoomOpen, availableSlots, maximumSlots, isCustom, isPrivate, lateJoinPossible);
            token.AddProperty(HostTokenProperties.c_HostPlatform, (int)HostTokenProperties.Platforms.PC_Steam);

            // Both lookups stay null when there is no active lobby or user, or when the active one
            // is not a Steam type.
            SteamNetwork.SteamLobby steamLobby = null;
            PlatformNetwork.Lobby lobby = PlatformManager.Instance.Network.GetActiveLobby();
            if (lobby != null)
            {
                steamLobby = lobby as SteamNetwork.SteamLobby;
            }

            SteamUsers.SteamPlatformUser ownUser = null;
            PlatformUsers.User user = PlatformManager.Instance.Users.GetActiveUser();
            if (user != null)
            {
                ownUser = user as SteamUsers.SteamPlatformUser;
            }

            // Without a Steam user or lobby, the Nil id is written instead, so both keys are
            // present in every token this method builds.
            token.AddProperty(c_HostSteamId, ownUser != null ? ownUser.SteamID.m_SteamID : Steamworks.CSteamID.Nil.m_SteamID);
            token.AddProperty(c_HostLobbyId, steamLobby != null ? steamLobby.SteamID.m_SteamID : Steamworks.CSteamID.Nil.m_SteamID);

            return token;
        }

        public override PlatformNetwork.Lobby GetHostLobby(PhotonSession hostSession)
        {
            if (hostSession == null)
            {
                return null;
            }

            var token = hostSession.GetProtocolToken() as BSONProtocolToken;
            if (token.HasKey(SteamTokenManager.c_HostLobbyId))
            {
                // A lobby handle is built from the stored id alone, so a host that wrote Nil
                // yields a lobby carrying the Nil id, not null.
                var lobbyId = (ulong)token.bson[SteamTokenManager.c_HostLobbyId];
                var steamLobby = new SteamNetwork.SteamLobby();
                steamLobby.SteamID = (Steamworks.CSteamID)lobbyId;
                return steamLobby;
            }

            return null;
        }

        public override bool IsHostLobby(PhotonSession hostSession, PlatformNetwork.Lobby lobby)
        {
            var token = hostSession.GetProtocolToken() as BSONProtocolToken;
            if (token.HasKey(SteamTokenManager.c_HostLobbyId))
            {
                var lobbyId = (ulong)token.bson[SteamTokenManager.c_HostLobbyId];

                if (lobby != null)
                {
                    var steamLobby = lobby as SteamNetwork.SteamLobby;
                    // Matches only when the given lobby is a Steam lobby whose numeric id equals
                    // the id the host advertised.
                    if (steamLobby != null && steamLobby.SteamID.m_SteamID == lobbyId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool IsHostFriend(PhotonSession hostSession)
        {
            var token = hostSession.GetProtocolToken() as BSONProtocolToken;
            if (token.HasKey(SteamTokenManager.c_HostSteamId))
            {
                // Wraps the advertised id in a user object so the platform's friend check can take
                // it.
                var steamId = (ulong)token.bson[SteamTokenManager.c_HostSteamId];
                var steamUser = new SteamUsers.SteamPlatformUser();
                steamUser.SteamID = (Steamworks.CSteamID)steamId;
                if (steamUser != null)
                {
                    return PlatformManager.Instance.Users.IsFriend(steamUser);
                }
            }

            return false;
        }

        protected override int _GetCrossPlatformFlags()
        {
            // Each enum ordinal is a bit position: Nintendo_Switch 1, XBOX_One 2, Playstation_4 3,
            // PC_ValdeTro 4, PC_DMM 5, giving 2+4+8+16+32 = 62, with PC_Steam's bit 0 left clear.
            return (1 << (int)HostTokenProperties.Platforms.Nintendo_Switch)
                | (1 << (int)HostTokenProperties.Platforms.Playstation_4)
                | (1 << (int)HostTokenProperties.Platforms.PC_DMM)
                | (1 << (int)HostTokenProperties.Platforms.PC_ValdeTro)
                | (1 << (int)HostTokenProperties.Platforms.XBOX_One);
        }
    }
}
