// Stand-in for the PlayFab title's backend: accounts, cloud script functions, leaderboards, news (Hosting.cs) and store kept in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.ClientModels;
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
        }

        // Matches the game's SecretCodeReturnCodes.ExpiredOrInvalid.
        private const long c_secretCodeRefused = 2;

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Account> _accountsBySteamTicket = new Dictionary<string, Account>();
        private static readonly Random _random = new Random();
        private static Account _player;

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
            return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
        }

        public static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request)
        {
            switch (request.FunctionName)
            {
                case "player_check":
                    // No pending items, no tournament data (none is running), and the server's clock.
                    return new ExecuteCloudScriptResult
                    {
                        FunctionResult = new JsonObject
                        {
                            { "pending_items", new JsonArray() },
                            { "server_time", new JsonObject { { "Time", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) } } }
                        }
                    };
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
                    // No tournament is running, so no leaderboard takes the match.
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

        /// <summary>No statistic has any entry: leaderboards start empty and no tournament fills them.</summary>
        public static List<PlayerLeaderboardEntry> GetLeaderboard()
        {
            return new List<PlayerLeaderboardEntry>();
        }

        /// <summary>The news the title has published (none unless the host set them).</summary>
        public static List<TitleNewsItem> GetTitleNews()
        {
            return new List<TitleNewsItem>(Hosting.TitleData.News);
        }

        /// <summary>No store lists an item, so nothing can be bought.</summary>
        public static List<StoreItem> GetStoreItems()
        {
            return new List<StoreItem>();
        }
    }
}
