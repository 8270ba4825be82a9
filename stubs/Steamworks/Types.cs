// Stand-in for the store client SDK's id and handle types and enums.
namespace Steamworks
{
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public bool IsValid()
        {
            return m_SteamID != 0;
        }

        public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
        public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
        public static bool operator !=(CSteamID x, CSteamID y) { return !(x == y); }
        public override bool Equals(object other) { return other is CSteamID && this == (CSteamID)other; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID that) { return that.m_GameID; }
    }

    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public static bool operator ==(HAuthTicket x, HAuthTicket y) { return x.m_HAuthTicket == y.m_HAuthTicket; }
        public static bool operator !=(HAuthTicket x, HAuthTicket y) { return !(x == y); }
        public override bool Equals(object other) { return other is HAuthTicket && this == (HAuthTicket)other; }
        public override int GetHashCode() { return m_HAuthTicket.GetHashCode(); }
        public override string ToString() { return m_HAuthTicket.ToString(); }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public enum EResult
    {
        k_EResultOK,
        k_EResultInvalidParam
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1
    }

    public enum EFriendFlags
    {
        k_EFriendFlagImmediate
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline
    }

    public enum EFriendRelationship
    {
        k_EFriendRelationshipFriend
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate,
        k_ELobbyTypeFriendsOnly,
        k_ELobbyTypePublic,
        k_ELobbyTypeInvisible
    }

    public enum EGamepadTextInputMode
    {
        k_EGamepadTextInputModeNormal,
        k_EGamepadTextInputModePassword
    }

    public enum EGamepadTextInputLineMode
    {
        k_EGamepadTextInputLineModeSingleLine,
        k_EGamepadTextInputLineModeMultipleLines
    }
}
