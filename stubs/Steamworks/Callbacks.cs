// Stand-in for the store client SDK's callback and call-result plumbing and the callback structs the game handles.
namespace Steamworks
{
    /// <summary>
    /// The client is not running, so nothing is ever dispatched to the handler it was created with.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private Callback()
        {
        }

        /// <summary>
        /// The handler is dropped and nothing is registered, whereas Steamworks.NET registers it to
        /// run from SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>();
        }
    }

    /// <summary>
    /// No call it waits for ever completes.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private CallResult()
        {
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>();
        }

        /// <summary>
        /// The handle is ignored, while Steamworks.NET ties the result to that call so its delegate
        /// runs when the call finishes.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall)
        {
        }
    }

    public struct LobbyInvite_t
    {
        /// <summary>
        /// These callback ids are not the values the SDK uses.
        /// </summary>
        public const int k_iCallback = 1;
        public ulong m_ulSteamIDUser;
        public ulong m_ulSteamIDLobby;
        public ulong m_ulGameID;
    }

    public struct LobbyEnter_t
    {
        public const int k_iCallback = 2;
        public ulong m_ulSteamIDLobby;
        public uint m_rgfChatPermissions;
        public bool m_bLocked;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t
    {
        public const int k_iCallback = 3;
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    public struct LobbyGameCreated_t
    {
    }

    public struct LobbyCreated_t
    {
        public const int k_iCallback = 4;
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public const int k_iCallback = 5;
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct RemoteStorageFileWriteAsyncComplete_t
    {
    }
}
