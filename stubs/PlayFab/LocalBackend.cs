// Stand-in for the PlayFab title's backend: accounts, cloud script functions, statistics and their leaderboards, the title's
// data (Hosting.cs: news, tournament) and store kept in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Hosting;
using PlayFab.Json;
using UnityEngine.Hosting;

namespace PlayFab
{
    internal static class LocalBackend
    {
        /// <summary>A call the backend turns down; the client API hands its message to the error callback.</summary>
        internal class Refusal : Exception
        {
            public Refusal(string message) : base(message)
            {
            }
        }

        private class Account
        {
            public string PlayFabId;
            public DateTime? LastLoginTime;
            public string DisplayName;
        }

        // Matches the game's SecretCodeReturnCodes.ExpiredOrInvalid.
        private const long c_secretCodeRefused = 2;
        // Matches the game's PlayFabManager.c_leaderboardFormat: a tournament's statistic, by the leaderboard's id.
        private const string c_leaderboardFormat = "Leaderboard_{0}";

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Account> _accountsBySteamTicket = new Dictionary<string, Account>();
        private static readonly Random _random = new Random();
        private static Account _player;
        /// <summary>Each statistic's values by PlayFab id, by the statistic's name and version.</summary>
        private static readonly Dictionary<(string, int?), Dictionary<string, int>> _statistics = new Dictionary<(string, int?), Dictionary<string, int>>();

        static LocalBackend()
        {
            // A new run of the game starts signed out; the accounts stay, as on a server.
            Host.Booted += () =>
            {
                lock (_lock)
                    _player = null;
            };
        }

        public static bool IsLoggedIn
        {
            get
            {
                lock (_lock)
                    return _player != null;
            }
        }

        /// <summary>
        /// One account per ticket. An empty ticket (the game's when no Steam client runs) is refused
        /// as the backend refuses a ticket Steam does not vouch for.
        /// </summary>
        public static LoginResult LoginWithSteam(LoginWithSteamRequest request)
        {
            lock (_lock)
            {
                string ticket = request.SteamTicket ?? string.Empty;
                if (ticket.Length == 0)
                    throw new Refusal("InvalidSteamTicket: Steam API AuthenticateUserTicket refused an empty ticket");
                if (!_accountsBySteamTicket.TryGetValue(ticket, out var account))
                {
                    if (request.CreateAccount != true)
                        throw new Refusal("User not found");

                    account = new Account { PlayFabId = _random.NextInt64().ToString("X16") };
                    _accountsBySteamTicket.Add(ticket, account);
                }

                var result = new LoginResult
                {
                    PlayFabId = account.PlayFabId,
                    LastLoginTime = account.LastLoginTime
                };
                account.LastLoginTime = DateTime.UtcNow;
                _player = account;
                return result;
            }
        }

        public static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request)
        {
            lock (_lock)
                _player.DisplayName = request.DisplayName;
            return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
        }

        public static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request)
        {
            switch (request.FunctionName)
            {
                case "player_check":
                    // No pending items, the server's clock, and the tournament the title runs (if one does).
                    var check = new JsonObject
                    {
                        { "pending_items", new JsonArray() },
                        { "server_time", new JsonObject { { "Time", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) } } }
                    };
                    Tournament tournament = TitleData.Tournament;
                    if (tournament != null)
                    {
                        check.Add("cur_tour_data", tournament.Rules);
                        check.Add("cur_iteration", (long)tournament.LeaderboardIteration);
                        check.Add("reset_time", (long)tournament.ResetSeconds);
                        check.Add("last_tour_end", tournament.LastEnd.ToString("o", CultureInfo.InvariantCulture));
                    }
                    return new ExecuteCloudScriptResult { FunctionResult = check };
                case "get_remote_loot":
                    return new ExecuteCloudScriptResult
                    {
                        FunctionResult = new JsonObject { { "pending_items", new JsonArray() } }
                    };
                case "redeem_secret_code":
                    // The title has no secret codes, so every code is unknown and refused.
                    return new ExecuteCloudScriptResult
                    {
                        FunctionResult = new JsonObject { { "secret_response", c_secretCodeRefused } }
                    };
                case "player_tournament_update":
                    _RecordScores(JObject.FromObject(request.FunctionParameter));
                    return new ExecuteCloudScriptResult();
                case "loot_received_confirmation":
                    // Nothing is pending, so there is nothing to clear.
                    return new ExecuteCloudScriptResult();
                default:
                    return new ExecuteCloudScriptResult
                    {
                        Error = new ScriptExecutionError { Message = $"CloudScriptNotFound: No function named {request.FunctionName} was found to execute" }
                    };
            }
        }

        /// <summary>
        /// A match's scores, as the game sends them (the parameter's JSON): each player's value in the leaderboard's
        /// statistic, at the sent iteration, is the sum of its final scores (a plain rule: the real server's is not known).
        /// </summary>
        private static void _RecordScores(JObject match)
        {
            var statistic = (string.Format(c_leaderboardFormat, (int)match["leaderboardId"]), (int?)match["leaderboardIteration"]);
            lock (_lock)
            {
                if (!_statistics.TryGetValue(statistic, out var values))
                    _statistics.Add(statistic, values = new Dictionary<string, int>());
                foreach (JToken player in match["playersData"])
                {
                    values.TryGetValue((string)player["playerFabId"], out int value);
                    values[(string)player["playerFabId"]] = value + (int)player["finalScore"];
                }
            }
        }

        /// <summary>The statistic's entries, best first (at most MaxResultsCount).</summary>
        public static GetLeaderboardResult GetLeaderboard(GetLeaderboardRequest request)
        {
            lock (_lock)
            {
                return new GetLeaderboardResult
                {
                    Leaderboard = _Ranked(request.StatisticName, request.Version).Take(request.MaxResultsCount ?? 10).ToList(),
                    NextReset = _NextReset()
                };
            }
        }

        /// <summary>
        /// The entries around the signed-in player's (at most MaxResultsCount), its own included: last, at 0, while it
        /// has none.
        /// </summary>
        public static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request)
        {
            lock (_lock)
            {
                List<PlayerLeaderboardEntry> ranked = _Ranked(request.StatisticName, request.Version);
                int at = ranked.FindIndex(e => e.PlayFabId == _player.PlayFabId);
                if (at < 0)
                {
                    at = ranked.Count;
                    ranked.Add(new PlayerLeaderboardEntry { Position = at, PlayFabId = _player.PlayFabId, DisplayName = _player.DisplayName });
                }
                int count = Math.Min(request.MaxResultsCount ?? 10, ranked.Count);
                int first = Math.Clamp(at - (count - 1) / 2, 0, ranked.Count - count);
                return new GetLeaderboardAroundPlayerResult { Leaderboard = ranked.GetRange(first, count), NextReset = _NextReset() };
            }
        }

        private static List<PlayerLeaderboardEntry> _Ranked(string statisticName, int? version)
        {
            var ranked = new List<PlayerLeaderboardEntry>();
            if (_statistics.TryGetValue((statisticName, version), out var values))
            {
                foreach (var value in values.OrderByDescending(v => v.Value))
                {
                    ranked.Add(new PlayerLeaderboardEntry
                    {
                        Position = ranked.Count,
                        PlayFabId = value.Key,
                        StatValue = value.Value,
                        DisplayName = _accountsBySteamTicket.Values.FirstOrDefault(a => a.PlayFabId == value.Key)?.DisplayName
                    });
                }
            }
            return ranked;
        }

        /// <summary>
        /// A tournament runs a week from the last one's end, as the game's screens show it, and its leaderboard resets half
        /// the reset time after it ends (the game counts down to the end as the reset less that half). None without one.
        /// </summary>
        private static DateTime? _NextReset()
        {
            Tournament tournament = TitleData.Tournament;
            return tournament?.LastEnd.AddDays(7).AddSeconds(tournament.ResetSeconds / 2);
        }

        /// <summary>The news the title has published (none unless the host set them).</summary>
        public static List<TitleNewsItem> GetTitleNews()
        {
            return new List<TitleNewsItem>(TitleData.News);
        }

        /// <summary>No store lists an item, so nothing can be bought.</summary>
        public static List<StoreItem> GetStoreItems()
        {
            return new List<StoreItem>();
        }
    }
}
