/*
 * Implements the platform network layer on Steam. Lobbies are created and joined through Steam
 * matchmaking, and the current lobby is tracked in _activeLobby. Joinable sessions are advertised
 * to friends through the rich presence "connect" value, which holds the join command followed by
 * one packed token of six space-separated fields. The same token is parsed from the launch command
 * line once storage is ready, and again from rich presence join requests. A valid token becomes
 * _activeInvite, which ProcessActiveInvite turns into the join game state. The call results used
 * by CreateLobby and JoinLobby are created in Initialize, so Initialize must succeed before those
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Serialization;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.Utils;

namespace TalviNix
{
    public class SteamNetwork : PlatformNetwork
    {
        // Steam
        protected Steamworks.Callback<Steamworks.LobbyInvite_t> _lobbyInvite;
        protected Steamworks.Callback<Steamworks.LobbyEnter_t> _lobbyEnter;
        protected Steamworks.Callback<Steamworks.LobbyDataUpdate_t> _lobbyDataUpdate;
        protected Steamworks.Callback<Steamworks.LobbyGameCreated_t> _lobbyGameCreated;
        protected Steamworks.Callback<Steamworks.GameRichPresenceJoinRequested_t> _gameRichPresenceJoinRequested;

        /// <summary>
        /// Each call result waits on one API call at a time. Set replaces the call being waited on,
        /// so overlapping CreateLobby calls report only the latest one.
        /// </summary>
        private Steamworks.CallResult<Steamworks.LobbyEnter_t> OnLobbyEnterCallResult;
        private Steamworks.CallResult<Steamworks.LobbyCreated_t> OnLobbyCreatedCallResult;

        /// <summary>
        /// Lobby handle carrying a Steam lobby id. ToString returns the numeric id, which becomes
        /// the first field of invite strings.
        /// </summary>
        public class SteamLobby : PlatformNetwork.Lobby
        {
            public Steamworks.CSteamID SteamID { get; set; }

            public override string ToString()
            {
                return SteamID.ToString();
            }
        };

        // Strings
        public string joinCommand   = "+join";
        public string modeCommand   = "+mode";
        public string seatsCommand  = "+seats";

        // Success - Returns True
        public override bool Initialize()
        {
            // Returns false without registering anything if the base setup fails or SteamManager
            // is not initialized. Only after both succeed are the callbacks, call results and
            // invite check started.
            if (!base.Initialize())
            {
                return false;
            }

            if (!SteamManager.Initialized)
            {
                return false;
            }

            // Steam callbacks
            _lobbyInvite = Steamworks.Callback<Steamworks.LobbyInvite_t>.Create   (_OnLobbyInvite);
            _lobbyEnter = Steamworks.Callback<Steamworks.LobbyEnter_t>.Create    (_OnLobbyEnter);
            _lobbyDataUpdate = Steamworks.Callback<Steamworks.LobbyDataUpdate_t>.Create(_OnLobbyDataUpdate);
            _gameRichPresenceJoinRequested = Steamworks.Callback<Steamworks.GameRichPresenceJoinRequested_t>.Create(_OnGameRichPresenceJoinRequested);

            OnLobbyEnterCallResult = Steamworks.CallResult<Steamworks.LobbyEnter_t>.Create(_OnLobbyEnter);
            OnLobbyCreatedCallResult = Steamworks.CallResult<Steamworks.LobbyCreated_t>.Create(_OnLobbyCreated);

            // The launch arguments are checked once at startup, so a game launched from an invite
            // picks it up without needing a join request callback.
            StartCoroutine(_CheckInviteArgumentsRoutine());

            return true;
        }

        /// <summary>
        /// Waits until platform storage reports ready, then one more frame, before parsing. The
        /// parse consults the mode manager and the build description, so they must be set up first.
        /// </summary>
        private IEnumerator _CheckInviteArgumentsRoutine()
        {
            yield return new WaitUntil(() =>
            { 
                return GameManagers.Platform.Storage.IsReady();
            });

            yield return null; // Wait an extra frame to make sure all the managers finish initializing

            // Check arguments
            _CheckInviteArguments(Environment.GetCommandLineArgs());
        }
        
        public override Lobby GetLobby(string lobbyData) { return null; }

        // Methods
        public override void CreateLobby(LobbyPrivacyType type, int maxPlayers)
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // Any privacy type not handled in the switch falls back to a public Steam lobby.
            Steamworks.ELobbyType steamType = Steamworks.ELobbyType.k_ELobbyTypePublic;

            switch(type)
            {
                case (LobbyPrivacyType.FriendsOnly):
                    steamType = Steamworks.ELobbyType.k_ELobbyTypeFriendsOnly;
                    break;
                case (LobbyPrivacyType.Invisible):
                    steamType = Steamworks.ELobbyType.k_ELobbyTypeInvisible;
                    break;
                case (LobbyPrivacyType.Private):
                    steamType = Steamworks.ELobbyType.k_ELobbyTypePrivate;
                    break;
            }

            Steamworks.SteamAPICall_t handle = Steamworks.SteamMatchmaking.CreateLobby(steamType, maxPlayers);
            // The result arrives later in _OnLobbyCreated, and _activeLobby is not set until then.
            OnLobbyCreatedCallResult.Set(handle);
        }

        public override void JoinLobby(PlatformNetwork.Lobby lobby)
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            if (lobby == null)
            {
                return;
            }

            // Only SteamLobby instances carry a Steam id, so any other Lobby subtype is rejected
            // with an error.
            SteamLobby steamLobby = lobby as SteamLobby;
            if (steamLobby == null)
            {
                Debug.LogError("Cannot join lobby! Invalid Steam lobby handle!");
                return;
            }

            Steamworks.SteamAPICall_t handle = Steamworks.SteamMatchmaking.JoinLobby(steamLobby.SteamID);
            // Completion goes to the call-result overload of _OnLobbyEnter, which also clears a
            // matching pending invite.
            OnLobbyEnterCallResult.Set(handle);
        }

        public override void LeaveLobby()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            if (_activeLobby == null)
            {
                return;
            }

            SteamLobby steamActiveLobby = _activeLobby as SteamLobby;

            // Leaving also empties the rich presence connect value, so friends stop seeing a join
            // option for the old lobby.
            Steamworks.SteamMatchmaking.LeaveLobby(steamActiveLobby.SteamID);
            Steamworks.SteamFriends.SetRichPresence("connect", "");
            _activeLobby = null;
        }

        public override void SetLobbyAvailable(int slotsAvailable)
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // With zero slots or no valid lobby, the join option is withdrawn rather than advertised.
            if (_activeLobby != null && (_activeLobby as SteamLobby).SteamID.IsValid() && slotsAvailable != 0)
            {
                // This public string writes the host key field as -1; the real key is only sent
                // with direct invites.
                Steamworks.SteamFriends.SetRichPresence("connect",  _GetInviteString(slotsAvailable));
            }
            else
            {
                Steamworks.SteamFriends.SetRichPresence("connect", "");
            }
        }

        public override void SetLobbyData(string key, string data) { }
        public override string GetLobbyData(Lobby lobby, string key)
        {
            return string.Empty;
        }

        public override bool InviteFriendToLobby(PlatformUsers.User user, int inviteSlots)
        {
            // Check steam is running
            if (!SteamManager.Initialized)
            {
                return false;
            }

            if (_activeLobby == null || !(_activeLobby as SteamLobby).SteamID.IsValid())
            {
                Debug.LogWarning("Cannot send invite! No active game lobby!");
                return false;
            }
            
            SteamUsers.SteamPlatformUser steamUser = user as SteamUsers.SteamPlatformUser;
            if (steamUser == null)
            {
                Debug.LogError("[SteamNetwork] Invalid steam user handle for invite request!");
                return false;
            }

            // Returns false without sending when the friend is already in the active lobby.
            if (Steamworks.SteamFriends.IsUserInSource(steamUser.SteamID, (_activeLobby as SteamLobby).SteamID))
            {
                return false;
            }

            // Direct invites carry the host privacy key, unlike the rich presence string built in
            // SetLobbyAvailable.
            string inviteString = _GetInviteString(inviteSlots, true);

            // The return value is Steam's report of whether the invite was sent.
            return Steamworks.SteamFriends.InviteUserToGame(steamUser.SteamID, inviteString);
        }

        public override void ProcessActiveInvite()
        {
            // Switches game state only when a parsed invite is pending.
            if (_activeInvite != null)
            {
                GameState<GameStateJoin>.Activate();
            }
        }
        
        private void _OnLobbyCreated(Steamworks.LobbyCreated_t pCallback, bool bIOFailure)
        {
            Debug.Log( "[" + Steamworks.LobbyCreated_t.k_iCallback + " - LobbyCreated] - " + pCallback.m_eResult + " -- " + pCallback.m_ulSteamIDLobby );
            // A failed creation is recorded too, with the nil id, as the room waits for a lobby
            // before it publishes its session; a nil lobby is never advertised.
            _activeLobby = new SteamLobby
            {
                SteamID = (Steamworks.CSteamID)pCallback.m_ulSteamIDLobby
            };
        }

        private void _OnLobbyInvite(Steamworks.LobbyInvite_t pCallback)
        {
            Debug.Log("[" + Steamworks.LobbyInvite_t.k_iCallback + " - LobbyInvite] - " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulGameID);
        }

        /// <summary>
        /// Callback overload: fires for any lobby entry, including ones not started through
        /// JoinLobby, and records the lobby only on a success response.
        /// </summary>
        private void _OnLobbyEnter(Steamworks.LobbyEnter_t pCallback)
        {
            Debug.Log("[" + Steamworks.LobbyEnter_t.k_iCallback + " - LobbyEnter] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);
            if (pCallback.m_EChatRoomEnterResponse != (uint)Steamworks.EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                return;
            }
            _activeLobby = new SteamLobby()
            {
                SteamID = (Steamworks.CSteamID)pCallback.m_ulSteamIDLobby
            };
        }

        /// <summary>
        /// Call-result overload for JoinLobby. The pending invite is cleared before the success
        /// check, so a failed join to the invited lobby still drops the invite. The lobby is
        /// recorded only when there was no IO failure and the enter response is success.
        /// </summary>
        private void _OnLobbyEnter(Steamworks.LobbyEnter_t pCallback, bool bIOFailure)
        {
            Debug.Log("[" + Steamworks.LobbyEnter_t.k_iCallback + " - LobbyEnter] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);
            // Check if this lobby was from the active invite, if it was, stop keeping track of it
            if (_activeInvite != null && (_activeInvite.Lobby as SteamLobby).SteamID == (Steamworks.CSteamID)pCallback.m_ulSteamIDLobby)
            {
                _activeInvite = null;
            }

            if (bIOFailure || pCallback.m_EChatRoomEnterResponse != (uint)Steamworks.EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                return;
            }
            _activeLobby = new SteamLobby()
            {
                SteamID = (Steamworks.CSteamID)pCallback.m_ulSteamIDLobby
            };
        }

        private void _OnLobbyDataUpdate(Steamworks.LobbyDataUpdate_t pCallback)
        {
            Debug.Log("[" + Steamworks.LobbyDataUpdate_t.k_iCallback + " - LobbyDataUpdate] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDMember + " -- " + pCallback.m_bSuccess);
        }

        /// <summary>
        /// Parses the friend's connect string, then calls ProcessActiveInvite even if that string
        /// was empty or invalid. An invite still pending from earlier therefore also triggers the
        /// join state.
        /// </summary>
        private void _OnGameRichPresenceJoinRequested(Steamworks.GameRichPresenceJoinRequested_t pCallback)
        {
            Debug.Log("[" + Steamworks.GameRichPresenceJoinRequested_t.k_iCallback + " - GameRichPresenceJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_rgchConnect);
            if (!string.IsNullOrEmpty(pCallback.m_rgchConnect))
            {
                // Splitting on spaces separates the join command from the packed token, matching
                // the layout of command-line arguments.
                _CheckInviteArguments(pCallback.m_rgchConnect.Split(' '));
            }

            ProcessActiveInvite();
        }

        /// <summary>
        /// Builds "&lt;join command&gt; &lt;packed&gt;", where the packed part wraps six
        /// space-separated fields: lobby id, selected mode id, slot count, host key (-1 unless
        /// requested), custom-mode flag and current region. For example, 3 slots without a host key
        /// give the fields id, mode, "3", "-1", "False", region. An active lobby is required, since
        /// its ToString supplies the first field.
        /// </summary>
        private string _GetInviteString(int inviteSlots, bool includeHostKey = false)
        {
            int hostKey = includeHostKey ? PlatformManager.Instance.GameSettings.hostPrivacyKey.Value : -1;
            bool customMode = GameManagers.ModeManager.RequestCustomMode;
            string region = PhotonConnectionManager.Instance.GetCurrentRegion();

            string data = string.Format("{0} {1} {2} {3} {4} {5}", _activeLobby.ToString(), GameManagers.ModeManager.GetSelectedModeInfo().id, inviteSlots, hostKey, customMode, region);
            // Packing passes the build description as its second argument, the same value
            // _CheckInviteArguments passes to Unpack.
            return string.Format("{0} {1}", joinCommand, Translator.Pack(data, PlatformManager.Instance.GetBuildDescription()));
        }

        /// <summary>
        /// If the join command appears more than once, the token after the last occurrence wins. A
        /// join command in the final position has no token after it and is ignored.
        /// </summary>
        private void _CheckInviteArguments(string[] args)
        {
            string incomingData = "";

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == joinCommand && args.Length > i + 1)
                {
                    incomingData = args[i + 1];
                }
            }

            if (!string.IsNullOrEmpty(incomingData))
            {
                string unpackedData = Translator.Unpack(incomingData, PlatformManager.Instance.GetBuildDescription());
                if (!string.IsNullOrEmpty(unpackedData))
                {
                    string[] dataSplit = unpackedData.Split(' ');
                    // Any field count other than six is ignored silently.
                    if (dataSplit.Length == 6)
                    {
                        // This error proofing is important considering we're connecting
                        // to unknown other clients over the internet via custom uri
                        try
                        {
                            // Each conversion throws on malformed text. The catch turns that into
                            // a warning and leaves _activeInvite unchanged.
                            Steamworks.CSteamID lobbyID      = (Steamworks.CSteamID) Convert.ToUInt64(dataSplit[0]);
                            int           modeItemID    = Convert.ToInt32(dataSplit[1]);
                            uint          inviteSlots   = Convert.ToUInt32(dataSplit[2]);
                            int           hostKey       = Convert.ToInt32(dataSplit[3]);
                            bool          customMode    = Convert.ToBoolean(dataSplit[4]);
                            string        region        = dataSplit[5];

                            // An invite is stored only for a valid lobby id, an available mode and
                            // 1 to 6 seats. For example, 0 or 7 seats are rejected, and any invite
                            // already pending stays as it was.
                            if (lobbyID.IsValid() && GameManagers.ModeManager.IsModeAvailable(modeItemID, true) && inviteSlots >= 1 && inviteSlots <= 6)
                            {
                                _activeInvite = new LobbyInvite
                                {
                                    Lobby           = new SteamLobby { SteamID = lobbyID },
                                    ModeItemId      = modeItemID,
                                    Seats           = inviteSlots,
                                    Key             = hostKey,
                                    CustomMode      = customMode,
                                    Region          = region
                                };
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("Error trying to decode invitation data string! " + e);
                        }
                    }
                }
            }
        }

    }
}
