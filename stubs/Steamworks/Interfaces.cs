// Stand-in for the store client SDK's user, friends, utils, apps, matchmaking, cloud storage and stats interfaces: with no client running they hold nothing and refuse every request, but for the session ticket of the stand-in Steam user (Hosting.cs), a sign-in service.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            // Always Nil here, where Steamworks.NET gives the signed-in user's id.
            return CSteamID.Nil;
        }

        private static uint _lastTicket;

        /// <summary>
        /// A ticket for the stand-in Steam user (its id's bytes), which a backend signs in; with no user, no ticket:
        /// the invalid handle and a length of 0.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = System.BitConverter.GetBytes(Hosting.StandInSteamUser.SteamId);
            if (Hosting.StandInSteamUser.SteamId == 0 || cbMaxTicket < ticket.Length)
            {
                pcbTicket = 0;
                return HAuthTicket.Invalid;
            }
            ticket.CopyTo(pTicket, 0);
            pcbTicket = (uint)ticket.Length;
            return new HAuthTicket(++_lastTicket);
        }

        /// <summary>
        /// Does nothing here, while the SDK ends the ticket so a backend no longer accepts it.
        /// </summary>
        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            // Always empty here, where the SDK returns the signed-in user's display name.
            return string.Empty;
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend)
        {
            return default(EFriendRelationship);
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            return false;
        }

        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            return false;
        }

        public static bool IsUserInSource(CSteamID steamIDUser, CSteamID steamIDSource)
        {
            return false;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            // Always the invalid id here, where the SDK gives the running game's app id.
            return AppId_t.Invalid;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }

        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            return false;
        }

        public static uint GetEnteredGamepadTextLength()
        {
            return 0;
        }

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = string.Empty;
            return false;
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            // Always empty here, where the SDK gives the name of the language the user chose for
            // the game.
            return string.Empty;
        }
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            return SteamAPICall_t.Invalid;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            return SteamAPICall_t.Invalid;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
        }
    }

    public static class SteamRemoteStorage
    {
        public static bool FileExists(string pchFile)
        {
            return false;
        }

        public static int GetFileSize(string pchFile)
        {
            return 0;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            return 0;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            return false;
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            return SteamAPICall_t.Invalid;
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }
    }
}
