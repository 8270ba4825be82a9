using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Networking API for server/matchmaking based games.
    /// </summary>
    public class PlatformNetwork : MonoBehaviour
    {
        /// <summary>
        ///     Types of platform network privacy.
        /// </summary>
        public enum LobbyPrivacyType
        {
            Private,
            FriendsOnly,
            Public,
            Invisible
        } // LobbyPrivacyType

        /// <summary>
        ///     Container for address and lobby information.
        /// </summary>
        public class Lobby
        {
        } // Lobby

        /// <summary>
        ///     Container for lobby invites.
        /// </summary>
        public class LobbyInvite
        {
            public Lobby Lobby { get; set; }
			public int ModeItemId { get; set; }
			public bool CustomMode { get; set; }
			public uint Seats { get; set; }
			public int Key { get; set; }
            public string Region { get; set; }
        } // LobbyInvite

        /// <summary>
        /// Defaults to true, so a subclass that never sets it keeps disconnect handling silent
        /// unless it chooses otherwise.
        /// </summary>
        virtual public bool IsSilentNetworking { get; set; } = true;
		virtual public bool IsLocalNetworking { get; set; }

        protected bool _silentNetworkChecking = true;

        /// <summary>
        /// Only Initialize clears this in the base class; subclasses own setting it when a lobby is
        /// created or joined.
        /// </summary>
        protected Lobby _activeLobby;
        /// <summary>
        /// Holds at most one pending incoming invite; a newer one replaces it unless the caller
        /// clears it first.
        /// </summary>
        protected LobbyInvite _activeInvite;
		protected LobbyPrivacyType _activeLobbyPrivacyType;

        /// <summary>
        ///     Initializes the network access.
        /// </summary>
        virtual public bool Initialize ()
        {
            _activeLobby = null;
            return true;
        } // Initialize

        /// <summary>
        ///     Is online access available?
        /// </summary>
        virtual public bool IsAvailable
        {
            get
            {
                // This only checks that some network interface is up. It does not prove that the
                // online service can be reached.
                return Application.internetReachability != NetworkReachability.NotReachable;
            }
        }

        /// <summary>
        ///     Request access to online services.
        /// </summary>
        /// <param name="silent">If a disconnect happens, should the platform to show a modal popup?</param>
        /// <param name="successCallback">Callback to be called in case of success in gaining access.</param>
        /// <param name="failCallback">Callback to be called in case of error gaining access.</param>
        /// <param name="user">Relevant user account for this request.</param>
        virtual public void RequestOnlineAccess (bool silent, System.Action successCallback, System.Action<NetworkDisconnectReason> failCallback, PlatformUsers.User user = null)
        {
			// Exactly one of the two callbacks fires, and it fires synchronously. Either callback
			// may be null, in which case that outcome is silently dropped.
			if (IsAvailable)
			{
				if (successCallback != null)
					successCallback();
			}
            else if (failCallback != null)
                failCallback(NetworkDisconnectReason.NetworkDown);
        } // RequestOnlineAccess

        /// <summary>
        ///     Refreshes the platform network.
        /// </summary>
        virtual public System.Collections.IEnumerator Refresh ()
        {
            // Yields once so callers can run this as a coroutine even when a platform has nothing
            // to refresh.
            yield return null;
        }

        /// <summary>
        ///     Gets the active lobby.
        /// </summary>
        virtual public Lobby GetActiveLobby ()
        {
            return _activeLobby;
        } // GetActiveLobby

        /// <summary>
        /// Returns null when the data cannot be turned into a lobby; callers must handle that case.
        /// </summary>
        virtual public Lobby GetLobby(string lobbyData)
        {
            return null;
        }

        /// <summary>
        /// Creates a online lobby.
        /// </summary>
        /// <param name="type">Privacy type.</param>
        /// <param name="maxPlayers">Maximum number of players allowed.</param>
        virtual public void CreateLobby(LobbyPrivacyType type, int maxPlayers)
        {
        } // CreateLobby

        /// <summary>
        /// Joins an online lobby.
        /// </summary>
        /// <param name="lobby">Lobby to join.</param>
        virtual public void JoinLobby(Lobby lobby)
        {
        } // JoinLobby

        /// <summary>
        ///     Leave the current lobby.
        /// </summary>
        virtual public void LeaveLobby ()
        {
        } // LeaveLobby

        /// <summary>
        ///     How many slots are available.
        /// </summary>
        /// <param name="slotsAvailable">Number of slots available.</param>
        virtual public void SetLobbyAvailable (int slotsAvailable)
        {}

        virtual public void SetLobbyData(string key, string data)
        {
        }
            
        /// <summary>
        /// An empty string means the key is absent or the platform stores no lobby data.
        /// </summary>
        virtual public string GetLobbyData(Lobby lobby, string key)
        {
            return string.Empty;
        }

        /// <summary>
        /// Trigger a invite to a friend for the actived lobby.
        /// </summary>
        /// <param name="user">Friend to be invited.</param>
        /// <param name="inviteSlots">Slots available on the invite (usually 1, can be more for groups). </param>
        /// <returns></returns>
        virtual public bool InviteFriendToLobby(PlatformUsers.User user, int inviteSlots)
        {
            // False means no invite was sent, including on platforms without friend invites.
            return false;
        } // InviteFriendToLobby

        /// <summary>
        /// Processes a platform incoming invite.
        /// </summary>
        virtual public void ProcessActiveInvite()
        {}

        /// <summary>
        /// Gets the active incoming invite.
        /// </summary>
        /// <returns></returns>
        virtual public LobbyInvite GetActiveInvite ()
        {
            return _activeInvite;
        } // GetActiveInvite

        /// <summary>
        /// Clears the current incoming invite.
        /// </summary>
        virtual public void ClearActiveInvite ()
        {
            // Call this after handling the invite so that the same invite is not processed again.
            _activeInvite = null;
        } // ClearActiveInvite

        /// <summary>
        /// Launches a web browser and goes to the specified URL.
        /// </summary>
        /// <param name="url">URL to open.</param>
        /// <returns>False if the external browser was unavailable.</returns>
        virtual public bool OpenUrl (string url)
        {
            // Application.OpenURL gives no result back, so this base version always reports
            // success.
            Application.OpenURL(url);
            return true;
        } // OpenUrl

        virtual public void UpdateModePressence(Inventory.GameModeInfo modeInfo)
        {

        }
    } // PlatformNetwork
} // TalviNix
