// Host-facing, not the PlayFab SDK's API: what the title has published on its backend (the start sets it from data).
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.Hosting
{
    public static class TitleData
    {
        /// <summary>The title's news, as the backend answers them.</summary>
        public static List<TitleNewsItem> News = new List<TitleNewsItem>();

        /// <summary>The tournament the title runs; none while null.</summary>
        public static Tournament Tournament;
    }

    /// <summary>A tournament, as the title's data holds it.</summary>
    public class Tournament
    {
        /// <summary>The rules, as the JSON text the game reads.</summary>
        public string Rules;
        /// <summary>The version of the leaderboard's statistic that the tournament fills.</summary>
        public int LeaderboardIteration;
        /// <summary>Seconds between a tournament's end and the next one's start.</summary>
        public int ResetSeconds;
        /// <summary>When the last tournament ended (UTC); the current one runs the week after it.</summary>
        public DateTime LastEnd;
    }
}
