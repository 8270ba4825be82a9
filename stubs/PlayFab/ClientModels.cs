// Stand-in for the PlayFab SDK's client models: the requests the game sends and the results it reads.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithSteamRequest
    {
        public bool? CreateAccount;
        public string TitleId;
        public string SteamTicket;
    }

    public class LoginResult
    {
        public string PlayFabId;
        /// <summary>The account's previous login; null on the first one.</summary>
        public DateTime? LastLoginTime;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    public class ExecuteCloudScriptResult
    {
        /// <summary>What the function returned, as JSON values (PlayFab.Json).</summary>
        public object FunctionResult;
        /// <summary>Set when the function could not run; FunctionResult is then null.</summary>
        public ScriptExecutionError Error;
    }

    public class ScriptExecutionError
    {
        public string Message;
        public string StackTrace;
    }

    public class GetLeaderboardRequest
    {
        public int? MaxResultsCount;
        public string StatisticName;
        public int? Version;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
        public DateTime? NextReset;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public int? MaxResultsCount;
        public string StatisticName;
        public int? Version;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
        public DateTime? NextReset;
    }

    public class PlayerLeaderboardEntry
    {
        public string DisplayName;
        public string PlayFabId;
        /// <summary>Zero-based rank.</summary>
        public int Position;
        public int StatValue;
    }

    public class GetTitleNewsRequest
    {
    }

    public class GetTitleNewsResult
    {
        public List<TitleNewsItem> News;
    }

    public class TitleNewsItem
    {
        public string Title;
        public string Body;
        public DateTime Timestamp;
    }

    public class GetStoreItemsRequest
    {
        public string StoreId;
    }

    public class GetStoreItemsResult
    {
        public List<StoreItem> Store;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class GetUserInventoryRequest
    {
    }

    /// <summary>
    /// Empty here, unlike the SDK's result, which carries Inventory and VirtualCurrency, so callers
    /// of this stub never see items or balances.
    /// </summary>
    public class GetUserInventoryResult
    {
    }
}
