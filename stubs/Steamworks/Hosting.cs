// Host-facing, not the store client SDK's API: the stand-in Steam user whose session tickets SteamUser answers (the start sets its id from data).
namespace Steamworks.Hosting
{
    public static class StandInSteamUser
    {
        /// <summary>0, the default, is no user: no ticket is answered, as with no client running.</summary>
        public static ulong SteamId;
    }
}
