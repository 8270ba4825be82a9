// Stand-in for the PlayFab SDK's settings: the title id that the game sends with its login.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Set in the editor for the real service; the local backend accepts any title.</summary>
        public static string TitleId;
    }
}
