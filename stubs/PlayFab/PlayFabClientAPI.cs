// Stand-in for the PlayFab client API: each call is answered by the local backend and delivered on a later frame.
using System;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return LocalBackend.IsLoggedIn;
        }

        public static void LoginWithSteam(LoginWithSteamRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The SDK fills a missing TitleId from PlayFabSettings and throws when none is set at
            // all; this stub forwards the request without that check.
            _Call("/Client/LoginWithSteam", false, () => LocalBackend.LoginWithSteam(request), resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/UpdateUserTitleDisplayName", true, () => LocalBackend.UpdateUserTitleDisplayName(request), resultCallback, errorCallback);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/ExecuteCloudScript", true, () => LocalBackend.ExecuteCloudScript(request), resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/GetLeaderboard", true, () => LocalBackend.GetLeaderboard(request), resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/GetLeaderboardAroundPlayer", true, () => LocalBackend.GetLeaderboardAroundPlayer(request), resultCallback, errorCallback);
        }

        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/GetTitleNews", true, () => new GetTitleNewsResult
            {
                News = LocalBackend.GetTitleNews()
            }, resultCallback, errorCallback);
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/GetStoreItems", true, () => new GetStoreItemsResult
            {
                Store = LocalBackend.GetStoreItems()
            }, resultCallback, errorCallback);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            _Call("/Client/GetUserInventory", true, () => new GetUserInventoryResult(), resultCallback, errorCallback);
        }

        /// <summary>
        /// Answers the call now and hands the result, or the refusal, to the frame pump, which
        /// calls back on the main thread in a later Update. Without a network no call reaches the
        /// backend: each fails as the SDK reports an unreachable host.
        /// </summary>
        private static void _Call<TResult>(string apiEndpoint, bool needsLogin, Func<TResult> answer, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            TResult result = default;
            PlayFabError error = null;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                error = new PlayFabError(apiEndpoint, "Cannot resolve destination host");
            }
            else if (needsLogin && !LocalBackend.IsLoggedIn)
            {
                // The SDK throws a PlayFabException with this message at the call itself, before
                // anything is sent. This stub instead delivers it through errorCallback on a later
                // frame.
                error = new PlayFabError(apiEndpoint, "Must be logged in to call this method");
            }
            else
            {
                try
                {
                    result = answer();
                }
                catch (LocalBackend.Refusal refusal)
                {
                    error = new PlayFabError(apiEndpoint, refusal.Message);
                }
            }

            PlayFabCallbackPump.Post(() =>
            {
                if (error != null)
                    errorCallback?.Invoke(error);
                else
                    resultCallback?.Invoke(result);
            });
        }
    }
}
