// Host-facing, not the PlayFab SDK's API: what the title has published on its backend (the start sets it from data).
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.Hosting
{
    public static class TitleData
    {
        /// <summary>The title's news, as the backend answers them.</summary>
        public static List<TitleNewsItem> News = new List<TitleNewsItem>();
    }
}
