/*
 * Connects the game to PlayFab: it logs the player in with a Steam session ticket, then loads
 * pending loot, tournament rules, server time, news and the item store through cloud scripts and
 * client API calls. Login runs in a fixed order: Authenticate starts _AuthWaitRoutine, whose login
 * callback calls _OnLoginResponse, which runs CheckPlayerStatus and then CheckNews; only after
 * both succeed does Authenticated become true. Tournament updates are queued and sent from Update
 * one at a time, but only while authenticated. Other requests go out at once, and their callbacks
 * update the shared state, chiefly ActiveTournament, RemoteLootItems, the server-time anchor and
 * LastLoginTime.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;

using Time = UnityEngine.Time;
using JsonUtility = UnityEngine.JsonUtility;

using Steamworks;

using RuleToken       = TalviNix.StatsAndAwards.TournamentRulesDataToken;
using ReadMadeToken   = TalviNix.StatsAndAwards.TournamentMatchDataToken;
using PlayerStats     = TalviNix.StatsAndAwards.PlayerStatsCollection;

using DispatchItem    = TalviNix.Inventory.DispatchItem;
using DispatchItems   = System.Collections.Generic.List<TalviNix.Inventory.DispatchItem>;
using ItemModifyAttempt = TalviNix.Inventory.ItemModifyAttempt;

namespace TalviNix
{
    /// <summary>
    /// Registers itself as GameManagers.PlayFab in Awake and survives scene loads, so callers reach
    /// it through that static slot.
    /// </summary>
    public class PlayFabManager : MonoBehaviour
    {
        /// <summary>
        /// SubmitSecretCode casts the server's integer reply straight to this enum, so the numbers
        /// must match the cloud script: 0 Success, 1 NoResponse, 2 ExpiredOrInvalid.
        /// </summary>
        public enum SecretCodeReturnCodes
        {
            Success = 0,
            NoResponse,
            ExpiredOrInvalid
        }

        ///////////////////////////////////////////////////////////////////
        // PlayFab Events
        //
        public const int e_turnamentInquiry = 0;
        public const int e_turnamentInquiryResponse = 1;
        public const int e_turnamentComputedResults = 2;

        /// <summary>
        /// Raised after a player check that succeeds while Authenticated is true, and once by
        /// _OnLoginResponse at the end of login whether or not the news check succeeded.
        /// </summary>
        public event Action OnPlayerCheck;

        /// <summary>
        /// A code longer than this is rejected as ExpiredOrInvalid without contacting the server; a
        /// 21-character code never leaves the client.
        /// </summary>
        public const int c_secretCodeMaxLen = 20;

        ///////////////////////////////////////////////////////////////////
        // Constant string field id definitions
        //

        // Cloud client controller script-related identifiers:
        public const string c_tournamentUpdateEvent =   @"player_tournament_update";
        public const string c_playerCheck =             @"player_check";
        public const string c_lootReceivedConfirmation = @"loot_received_confirmation";
        public const string c_tryModifyItem =           @"try_modify_inventory";
        public const string c_updateItemMetaData =      @"update_item_metadata";
        public const string c_getRemoteLoot =           @"get_remote_loot";
        public const string c_redeemSecretCode =        @"redeem_secret_code";

        // String identifiers.. these need to match arguments sent and received by cloud scripts
        public const string c_leaderboardFormat =       @"Leaderboard_{0}";
        /// <summary>
        /// Both CheckPlayerStatus and GetEndMatchRemoteLoot read this key, and each expects a JSON
        /// array of item objects under it.
        /// </summary>
        public const string c_pendingItems =            @"pending_items";
        /// <summary>
        /// SubmitSecretCode reads this key and parses its value as an integer SecretCodeReturnCodes
        /// value.
        /// </summary>
        public const string c_secretCodeResponse =      @"secret_response";
        public const string c_currentTournamentData =   @"cur_tour_data";
        public const string c_currentLeaderboardIteration = @"cur_iteration";
        public const string c_serverTime =              @"server_time";
        public const string c_tournamentResetTime =     @"reset_time";
        public const string c_lastTournamentEnd =       @"last_tour_end";
        public const string c_matchTimeUnits =          @"match_time_units";
        public const string c_itemNoteRemoteInventory = @"remote_inventory";
        /// <summary>
        /// CheckObtainableItemShop uses this currency key to look up prices in a store item's
        /// VirtualCurrencyPrices.
        /// </summary>
        public const string c_currencyRemoteGoldShards= @"RS";
        public const string c_inventoryUnlockResult =   @"unlock_result";
        ///////////////////////////////////////////////////////////////////

        public const string c_freemiumItemShopName = "freemium_shop";

        /// <summary>
        /// Replaced on every successful player check and set to null when the reply has no
        /// cur_tour_data; both leaderboard queries return early while it is null.
        /// </summary>
        public RuleToken ActiveTournament { get; protected set; }
        /// <summary>
        /// Null until the first successful CheckNews, which rebuilds the list from scratch each
        /// time.
        /// </summary>
        public List<TitleNewsItem> Announcements { get; protected set; }

        /// <summary>
        /// Set to true only in _OnLoginResponse, after both the player check and the news check
        /// succeed. It gates the Update queue, UpdateTournamentData, SubmitSecretCode and
        /// ModifyItemOnRemoteInventory.
        /// </summary>
        public bool Authenticated { get; protected set; }

        /// <summary>
        /// The getter reports news only once logged in. The setter also stamps LastLoginTime with
        /// the current ServerTime, so later player and news checks flag only items newer than the
        /// moment the flag was last set.
        /// </summary>
        public bool NewNews
        {
            get => Authenticated && _newNews;
            set
            {
                _newNews = value;
                LastLoginTime = ServerTime;
            }
        }

        /// <summary>
        /// _latestServerTime holds the server clock in UTC at the last player check;
        /// _latestServerTimeReqTime holds Time.unscaledTime at that moment. ServerTime extrapolates
        /// from this pair.
        /// </summary>
        private DateTime _latestServerTime;
        private float _latestServerTimeReqTime;

        private bool _newNews;

        public bool WelcomeScreenFirstOpened { get; set; }

        /// <summary>
        /// Turns true as soon as a player check or AddLoot supplies a non-empty list, and turns
        /// false after ConfirmLootReceived clears it.
        /// </summary>
        public bool PendingLoot => RemoteLootItems.Count > 0;
        public DispatchItems RemoteLootItems { get; protected set; }

        /// <summary>
        /// Filled from the login result; stays null until the first Steam login succeeds.
        /// </summary>
        private string _localFabID;
        public string GetLocalPlayFabID() => _localFabID;

        /// <summary>
        /// True from the start of the auth coroutine until login fails or the post-login checks
        /// finish. During this window Authenticate(onSuccess) only chains its callback, and
        /// Authenticate() does nothing.
        /// </summary>
        private bool _isAutheticating;

        /// <summary>
        /// This multicast delegate runs right after login returns a PlayFabId, while the player and
        /// news checks started by _OnLoginResponse are still in flight, so Authenticated can still
        /// be false inside these callbacks.
        /// </summary>
        private Action _onAuthSuccess;

        // NOTE: shouldn't really keep references across scenes
        private Inventory.StandaloneLootHelper _lootHelper;

        /// <summary>
        /// Adds the unscaled seconds elapsed since the last anchor. Example: the server reported
        /// 12:00:00 when unscaledTime was 100; at unscaledTime 130.5 this returns 12:00:30.5.
        /// Before any player check the base is default(DateTime).
        /// </summary>
        public DateTime ServerTime => _latestServerTime.AddSeconds(Time.unscaledTime - _latestServerTimeReqTime);

        /// <summary>
        /// Parsed from last_tour_end and stored in UTC; only CheckPlayerStatus sets it.
        /// </summary>
        public DateTime LastTournamentEndTime { get; protected set; }
        /// <summary>
        /// Compared with the tournament end time and with news timestamps to decide whether news is
        /// new. It is set at login and reset by the NewNews setter.
        /// </summary>
        public DateTime LastLoginTime { get; protected set; }

        /// <summary>
        /// A FIFO queue of cloud script calls. UpdateTournamentData fills it, and Update drains it
        /// one request at a time.
        /// </summary>
        private Queue<ExecuteCloudScriptRequest> _requestStack;
        /// <summary>
        /// Non-null while a queued request is in flight, so Update never has more than one queued
        /// request outstanding.
        /// </summary>
        private ExecuteCloudScriptRequest _activeRequest;
        private Coroutine _authRoutine;

        /// <summary>
        /// Store items keyed by ItemId parsed as an int, rebuilt by UpdateItemShop.
        /// </summary>
        private Dictionary<int, StoreItem> _itemShop;

        /// <summary>
        /// Collections are created here so that callbacks and Start never see null; _lootHelper may
        /// be absent, which is why its uses go through ?.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            GameManagers.PlayFab = this;

            _itemShop = new Dictionary<int, StoreItem>();

            _requestStack = new Queue<ExecuteCloudScriptRequest>();

            RemoteLootItems = new DispatchItems();

            _lootHelper = GetComponent<Inventory.StandaloneLootHelper>();
        }

        private void Start()
        {
            DevCon.DevConsole.Instance?.RegisterProvider(this);
            // Reauthenticates whenever the platform reports a user change.
            GameManagers.Platform.Users.OnUserChanged += Authenticate;
        }

        /*
         *  PlayFab REST calls aren't thread safe, so let's execute in main thread
         */
        private void Update()
        {
            // Queued requests stay in the queue until login completes; nothing is lost, only
            // delayed.
            if (!Authenticated)
                return;

            if (_activeRequest == null && _requestStack.Count > 0)
            {
                _activeRequest = _requestStack.Dequeue();

                // Both callbacks clear _activeRequest, so the next queued request goes out on a
                // later frame. A failed request is logged and not retried.
                PlayFabClientAPI.ExecuteCloudScript(_activeRequest,
                r =>
                {
                    _activeRequest = null;
                    Debug.Log($"[PlayFab] Send WriteTitleEvent: {r.FunctionResult}");
                }, error =>
                {
                    _activeRequest = null;
                    _OnError(error);
                });
            }
        }

        /// <summary>
        /// While a login is running, the new callback joins the current attempt; otherwise it
        /// replaces all earlier callbacks and any old coroutine is stopped before a new one starts.
        /// </summary>
        public void Authenticate(Action onSuccess)
        {
            if (_isAutheticating)
            {
                _onAuthSuccess += onSuccess;
                return;
            }

            _onAuthSuccess = onSuccess;
            if (_authRoutine != null)
                StopCoroutine(_authRoutine);

            _authRoutine = StartCoroutine(_AuthWaitRoutine());
        }

        /// <summary>
        /// Leaves _onAuthSuccess unchanged, so callbacks registered by an earlier
        /// Authenticate(onSuccess) run again when this attempt logs in.
        /// </summary>
        public void Authenticate()
        {
            if (_isAutheticating)
                return;

            if (_authRoutine != null)
                StopCoroutine(_authRoutine);

            _authRoutine = StartCoroutine(_AuthWaitRoutine());
        }

        /// <summary>
        /// If already logged in, it runs the waiting callbacks and stops; otherwise it marks the
        /// login as running, waits one frame, fetches a Steam ticket and sends it to PlayFab.
        /// </summary>
        private IEnumerator _AuthWaitRoutine()
        {
            if (Authenticated)
            {
                _onAuthSuccess?.Invoke();

                yield break;
            }

            _isAutheticating = true;

            yield return null;

            // Get session ticket.
            byte[] ticketByteArray = new byte[1024];
            uint ticketByteLength;
            // The buffer holds at most 1024 bytes; ticketByteLength receives the real ticket size,
            // and only that many bytes are encoded below.
            SteamUser.GetAuthSessionTicket(ticketByteArray, 1024, out ticketByteLength);

            // BitConverter writes each byte as two hex digits joined by dashes, and the loop drops
            // the dashes; bytes 0x0A, 0xFF become "0A-FF" and then "0AFF".
            string dashedHexTicket = BitConverter.ToString(ticketByteArray, 0, (int)ticketByteLength);
            var hexTicket = new StringBuilder();
            for (int i = 0; i < dashedHexTicket.Length; ++i)
            {
                // Optimization: not appending the current character if it is a dash.
                // Dashes exist since SteamUser.GetAuthSessionTicket returns an array of bytes.
                if (!Equals(dashedHexTicket[i], '-'))
                {
                    hexTicket.Append(dashedHexTicket[i]);
                }
            }
            // CreateAccount makes a first-time Steam user get a new PlayFab account instead of
            // failing the login.
            LoginWithSteamRequest steamRequest = new LoginWithSteamRequest 
            {
                CreateAccount = true,
                TitleId = PlayFabSettings.TitleId,
                SteamTicket = hexTicket.ToString()
            };

            // On success the login flag stays set until _OnLoginResponse's checks finish. On error
            // it is cleared here so a later Authenticate can retry.
            PlayFabClientAPI.LoginWithSteam(steamRequest, result =>
            {
                _OnLoginResponse(result);

                if (!string.IsNullOrEmpty(result.PlayFabId))
                    _onAuthSuccess?.Invoke();

            }, error =>
            {
                _OnError(error);
                _isAutheticating = false;
            });
        }
        /// <summary>
        /// Sends tournament update event to playfab. When possible use this for official calls at match end
        /// </summary>
        /// <param name="readyMadeToken"> previously generated match data token </param>
        public void UpdateTournamentData(ReadMadeToken readyMadeToken)
        {
            if (!Authenticated)
                return;

            _requestStack.Enqueue(new ExecuteCloudScriptRequest()
            {
                FunctionName = c_tournamentUpdateEvent,
                GeneratePlayStreamEvent = true,
                FunctionParameter = readyMadeToken
            });
        }

        /// <summary>
        /// Sends one event to playfab for each tournament, so there's room for multiple tournaments to exist live
        /// at the same time. Activity inside each tournament cohort doesn't go cross tournaments
        /// </summary>
        /// <param name="playerStatsCollection"> </param>
        public void UpdateTournamentData(PlayerStats playerStatsCollection)
        {
            if (!Authenticated)
                return;

            // If the player check fails, no token is built and nothing is queued.
            CheckPlayerStatus(success =>
            {
                if (success)
                {   // NOTE: this may be an issue on slow (mobile) devices as it's executing synchronously in main GUI thread!!
                    // Let's push it to a worker thread, and then re-queue the request..
                    new Thread(() => {
                        try
                        {
                            bool sendMatchData;
                            // ActiveTournament is passed as it stands, which is null when the
                            // player check found no tournament.
                            var postMatchData = new ReadMadeToken(ActiveTournament, ref playerStatsCollection, out sendMatchData);

                            if (sendMatchData)
                            {
                                _requestStack.Enqueue(new ExecuteCloudScriptRequest()
                                {
                                    FunctionName = c_tournamentUpdateEvent,
                                    GeneratePlayStreamEvent = true,
                                    FunctionParameter = postMatchData
                                });
                            }
                        }
                        catch (Exception e)
                        {
                           Console.WriteLine(e.ToString());
                        }
                    }).Start();
                }
            });
        }

        /// <summary>
        /// Unlike tournament updates, this call goes out at once instead of through the queue.
        /// Outcomes: not logged in gives NoResponse, a bad local format or script error gives
        /// ExpiredOrInvalid, and a transport error gives NoResponse.
        /// </summary>
        public void SubmitSecretCode(string code, Action<SecretCodeReturnCodes> onResponse)
        {
            if (!Authenticated)
            {
                onResponse?.Invoke(SecretCodeReturnCodes.NoResponse);
                return;
            }

            // Null, empty or over-length codes fail here with no server round trip.
            if (!_isCodeValid(code))
            {
                onResponse?.Invoke(SecretCodeReturnCodes.ExpiredOrInvalid);
                return;
            }

            RedeemSecredCodeParamData codeData = new RedeemSecredCodeParamData()
            {
                secretCode = code
            };

            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
            {
                FunctionName = c_redeemSecretCode,
                FunctionParameter = codeData
            }, r =>
            {
                if (r.Error != null)
                {
                    _OnServerExecutionError(r.Error);
                    onResponse?.Invoke(SecretCodeReturnCodes.ExpiredOrInvalid);
                    return;
                }

                if (!(r.FunctionResult is JsonObject fields))
                {
                    onResponse?.Invoke(SecretCodeReturnCodes.ExpiredOrInvalid);
                    return;
                }

                // The value is parsed as an integer and cast: "0" gives Success and "2" gives
                // ExpiredOrInvalid. The cast has no range check, so an integer outside 0–2 arrives
                // as an unnamed enum value.
                if (fields.TryGetValue(c_secretCodeResponse, out var outValue))
                {
                    if (int.TryParse(outValue.ToString(), out var responseEnumVal))
                    {
                        onResponse?.Invoke((SecretCodeReturnCodes)responseEnumVal);
                        return;
                    }
                    
                    onResponse?.Invoke(SecretCodeReturnCodes.ExpiredOrInvalid);
                }

            }, err =>
            {
                // Failures at the transport level count as NoResponse rather than as a rejected
                // code.
                onResponse?.Invoke(SecretCodeReturnCodes.NoResponse);
                _OnError(err);
            });

            bool _isCodeValid(string str)
            {
                if (string.IsNullOrEmpty(str) || str.Length > c_secretCodeMaxLen)
                {
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Gets players around current player's ranking and gives callback to the under-laying UI. Override
        /// @onLeaderboardResponse to get results directly from callee
        /// </summary>
        public void GetCurrentLeaderboardAroundPlayerData(int maxEntriesAroundPlayer, int tournamentId, Action<List<PlayerLeaderboardEntry>, DateTime?> onLeaderboardResponse)
        {
            if (ActiveTournament == null)
                return;

            PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest()
            {
                MaxResultsCount = maxEntriesAroundPlayer,
                StatisticName = string.Format(c_leaderboardFormat, ActiveTournament.leaderboardId),
                Version = ActiveTournament.LeaderboardIteration
            },
            r => 
            {
                onLeaderboardResponse?.Invoke(r.Leaderboard, r.NextReset);
            }, _OnError);
        }

        /// <summary>
        /// Gets complete leaderboard data for current tournament, depending on the playfab's configs it might 'max' out..
        /// Override @onLeaderboardResponse to get results directly from callee
        /// </summary>
        public void GetCurrentLeaderboardData(int maxEntriesAroundPlayer, int tournamentId, Action<List<PlayerLeaderboardEntry>, DateTime?> onLeaderboardResponse)
        {
            if (ActiveTournament == null)
                return;

            PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest()
            {
                MaxResultsCount = maxEntriesAroundPlayer,
                StatisticName = string.Format(c_leaderboardFormat, ActiveTournament.leaderboardId),
                Version = ActiveTournament.LeaderboardIteration
            },
            r =>
            {
                onLeaderboardResponse?.Invoke(r.Leaderboard, r.NextReset);
            }, _OnError);
        }

        // Check whether new tournament started, ended, and check for loot
        public void CheckPlayerStatus(Action<bool> onComplete)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn())
            {
                onComplete?.Invoke(false);
                return;
            }

            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
            {
                FunctionName = c_playerCheck
            }, r =>
            {
                if (r.Error != null)
                {
                    _OnServerExecutionError(r.Error);
                    onComplete?.Invoke(false);
                    return;
                }

                if (!(r.FunctionResult is JsonObject fields))
                {
                    onComplete?.Invoke(false);
                    return;
                }

                // Get loot
                if (fields.TryGetValue(c_pendingItems, out object outValue))
                {
                    if (outValue is JsonArray itemArray)
                    {
                        // Replaces the whole RemoteLootItems list rather than adding to it.
                        _ProccessLootInfo(itemArray);
                    }
                    else
                    {
                        // Uh oh
                        Debug.LogError(outValue.GetType() + "Should be: JsonObject (pending_items)");
                        onComplete?.Invoke(false);
                        return;
                    }
                }

                // Get current tournament data
                if (fields.TryGetValue(c_currentTournamentData, out outValue))
                {
                    // cur_tour_data is a JSON string deserialized into the rules token;
                    // cur_iteration and reset_time are stored separately and must be integer text
                    // for int.Parse.
                    ActiveTournament = JsonUtility.FromJson<RuleToken>(outValue as string);

                    if (ActiveTournament != null)
                    {
                        if (fields.TryGetValue(c_currentLeaderboardIteration, out outValue))
                            ActiveTournament.LeaderboardIteration = int.Parse(outValue.ToString());
                        if (fields.TryGetValue(c_tournamentResetTime, out outValue))
                            ActiveTournament.TournamentResetDuration = int.Parse(outValue.ToString());
                    }
                }
                else
                {
                    // No active tournament
                    ActiveTournament = null;
                }

                // Get remote time
                if (fields.TryGetValue(c_serverTime, out outValue))
                {
                    if (outValue is JsonObject resetTime)
                    {
                        // server_time is an object whose "Time" entry is a date string. If that
                        // string fails to parse, the old anchor is kept and the check continues.
                        if (DateTime.TryParse(resetTime["Time"] as string, out var remoteTime))
                        {
                            _latestServerTime = remoteTime.ToUniversalTime();
                            _latestServerTimeReqTime = Time.unscaledTime;
                        }
                    }
                    else
                    {
                        onComplete?.Invoke(false);
                        Debug.LogError(outValue.GetType() + "Should be: JsonObject (server_time)");
                        return;
                    }
                }

                // See if there's a new tournament
                if (fields.TryGetValue(c_lastTournamentEnd, out outValue))
                {
                    // If the last tournament ended after the last login, news is flagged. Example:
                    // last login 10:00, tournament end 11:00, so _newNews becomes true. The flag
                    // is set directly rather than through NewNews, so LastLoginTime is unchanged.
                    if (DateTime.TryParse(outValue as string, out var remoteTournamentEnd))
                    {
                        LastTournamentEndTime = remoteTournamentEnd.ToUniversalTime();
                        if (DateTime.Compare(LastLoginTime, LastTournamentEndTime) < 0)
                            _newNews = true;
                    }
                }

                // Immediate, depend on remote API so always invoke the onComplete unless connection was lost
                onComplete?.Invoke(true);

                // During login Authenticated is still false here, so _OnLoginResponse raises the
                // event itself after the news check.
                if (Authenticated)
                    OnPlayerCheck?.Invoke();

            }, (err) =>
            {
                onComplete?.Invoke(false);
                _OnError(err);
            });
        }

        /// <summary>
        /// Each element must be an object with "id", "q" and "r" holding integer text.
        /// {"id":"12","q":"3","r":"1"} becomes item 12 with quantity 3 and Source cast from 1.
        /// Non-object elements and ids missing from the item database are skipped.
        /// </summary>
        private void _ProccessLootInfo(JsonArray jsonItemList)
        {
            var dispatchList = new DispatchItems();
            foreach (object item in (List<object>)jsonItemList)
            {
                if (item is JsonObject dict)
                {
                    int key = int.Parse(dict["id"].ToString());
                    var itemInfo = GameManagers.Inventory.Database.GetItemInfo(key);
                    if (itemInfo != null)
                    {
                        dispatchList.Add(new DispatchItem()
                        {
                            info = itemInfo,
                            quantity = int.Parse(dict["q"].ToString()),
                            Source = (DispatchItem.Sources)int.Parse(dict["r"].ToString())
                        });
                    }
                }
            }

            RemoteLootItems = dispatchList;
        }

        /// <summary>
        /// Does not require Authenticated, and it only sets _newNews, never clears it. Any news
        /// item stamped after LastLoginTime counts: a login at 09:00 and an item at 09:30 mark news
        /// as new.
        /// </summary>
        public void CheckNews(Action<bool> onComplete)
        {
            PlayFabClientAPI.GetTitleNews(new GetTitleNewsRequest()
            {
            }, r =>
            {
                Announcements = new List<TitleNewsItem>();
                foreach (var item in r.News)
                {
                    Announcements.Add(item);

                    if (DateTime.Compare(LastLoginTime.ToUniversalTime(), item.Timestamp.ToUniversalTime()) < 0)
                        _newNews = true;
                }

                // Immediate, depend on remote API so always invoke the onComplete unless connection was lost
                onComplete?.Invoke(true);
            }, err =>
            {
                onComplete?.Invoke(false);
                _OnError(err);
            });
        }

        /// <summary>
        /// The store is cleared before refilling, so it holds only the latest reply. Each ItemId
        /// must be integer text, and two items with the same parsed id make Dictionary.Add throw.
        /// </summary>
        public void UpdateItemShop(Action<bool> onComplete)
        {
            PlayFabClientAPI.GetStoreItems(new GetStoreItemsRequest()
            {
                StoreId = c_freemiumItemShopName
            }, r =>
            {
                _itemShop.Clear();

                foreach (var item in r.Store)
                {
                    _itemShop.Add(int.Parse(item.ItemId), item);
                }

                onComplete?.Invoke(true);

            }, err => 
            {
                _OnError(err);
                onComplete?.Invoke(false);
            });
        }

        /// <summary>
        /// Returns true for any item in the last loaded store. cost is its price in the RS
        /// currency, left at 0 when the item has no such price while the method still returns true.
        /// </summary>
        public bool CheckObtainableItemShop(int itemId, out uint cost)
        {
            cost = 0;
            if (_itemShop.TryGetValue(itemId, out var shopItem))
            {
                shopItem.VirtualCurrencyPrices.TryGetValue(c_currencyRemoteGoldShards, out cost);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The server is told first; only after it accepts is the loot played locally against the
        /// user's items and the pending list cleared. On failure the list is kept, so the call can
        /// be repeated. Without a loot helper the list is cleared with no cutscene.
        /// </summary>
        public void ConfirmLootReceived(Action<bool> onComplete)
        {
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
            {
                FunctionName = c_lootReceivedConfirmation,
            }, r =>
            {

                if (r.Error != null)
                {
                    _OnServerExecutionError(r.Error);
                    onComplete?.Invoke(false);
                    return;
                }

                _lootHelper?.Run(RemoteLootItems, GameManagers.Inventory.GetUserItems());
                _lootHelper?.PlayLootCutscene();
                RemoteLootItems.Clear();
                
                onComplete?.Invoke(true);

            }, err =>
            {
                onComplete?.Invoke(false);
                _OnError(err);
            });
        }
        
        /// <summary>
        /// The callback runs once on every path with a list, which is empty on any error. Unlike
        /// _ProccessLootInfo, it sets no Source and leaves RemoteLootItems untouched.
        /// </summary>
        public void GetEndMatchRemoteLoot(Action<DispatchItems> onReceiveEndGameLoot)
        {
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
            {
                FunctionName = c_getRemoteLoot
            }, r =>
            {
                var list = new DispatchItems();
                if (r.Error != null)
                {
                    _OnServerExecutionError(r.Error);
                    onReceiveEndGameLoot?.Invoke(list);
                    return;
                }

                if (!(r.FunctionResult is JsonObject fields))
                {
                    onReceiveEndGameLoot?.Invoke(list);
                    return;
                }

                // Get endmatch loot
                if (fields.TryGetValue(c_pendingItems, out var outValue))
                {
                    if (outValue is JsonArray itemArray)
                    {
                        foreach (var obj in (List<object>)itemArray)
                        {
                            if (obj is JsonObject dict)
                            {
                                int key = int.Parse(dict["id"].ToString());
                                var itemInfo = GameManagers.Inventory.Database.GetItemInfo(key);
                                if (itemInfo != null)
                                {
                                    list.Add(new DispatchItem()
                                    {
                                        info = itemInfo,
                                        quantity = int.Parse(dict["q"].ToString()),

                                    });
                                }
                            }
                        }

                        onReceiveEndGameLoot?.Invoke(list);
                    }
                    else
                    {
                        Debug.LogError(outValue.GetType() + "Should be: JsonObject (pending_items)");
                        onReceiveEndGameLoot?.Invoke(list);
                    }
                }
                else
                {
                    onReceiveEndGameLoot?.Invoke(list);
                }
            },(err) =>
            {
                _OnError(err);
                onReceiveEndGameLoot?.Invoke(new DispatchItems());
            });
        }

        /// <summary>
        /// A null container falls back to the user's items. The request waits until Authenticated
        /// is true, and on error the callback receives null.
        /// </summary>
        public void GetFromRemoteInventory(Inventory.IItemContainer itemContainer, Action<Inventory.IItemContainer> onRemoteInventoryUpdated)
        {
            if (itemContainer == null)
                itemContainer = GameManagers.Inventory.GetUserItems();

            StartCoroutine(_DelayedAuthenticatedCallRoutine(() =>
            {
                PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r =>
                {
                },
                err =>
                {
                    _OnError(err);
                    onRemoteInventoryUpdated?.Invoke(null);
                });
            }));
        }

        public void UpdateSerializedItemMetaData(Inventory.Item item)
        {
        }

        /// <summary>
        /// Returns with no callback when not authenticated. Items not used by the remote inventory
        /// are reported as success at once with a null attempt.
        /// </summary>
        public void ModifyItemOnRemoteInventory(Inventory.ItemInfo item, int quantity, Action<bool, ItemModifyAttempt> onResult)
        {
            if (!Authenticated)
                return;
            
            if (!item.usedByRemoteInventory)
            {
                onResult?.Invoke(true, null);
                return;
            }
        }

        private void _OnLoginResponse(LoginResult result)
        {
            // On a first login the server sends no previous login time, so MinValue makes any
            // tournament end or news item count as new.
            if (result.LastLoginTime != null)
                LastLoginTime = result.LastLoginTime.Value.ToUniversalTime();
            else
                LastLoginTime = DateTime.MinValue;

            _localFabID = result.PlayFabId;

            string displayName = GameManagers.Platform.Users.Moniker();
            // Names longer than 24 characters are cut to 23 plus an ellipsis, so a 30-character
            // name becomes 24 characters.
            if(displayName.Length > 24)
            {
                displayName = displayName.Substring(0, 23) + "…";
            }
            // Runs independently of the checks below; a failure here is only logged and does not
            // block authentication.
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest()
            {
                DisplayName = displayName
            },
            r =>
            {
                Debug.Log($"[PlayFab] Display Name updated to: {r.DisplayName}");
            }, _OnError);

            // Self check status, should we care about inform result?
            CheckPlayerStatus(pc_success =>
            {
                if (pc_success)
                {
                    // Authenticated becomes true only when both the player check and the news
                    // check succeed. If the player check fails, _isAutheticating is cleared so
                    // a later Authenticate call can retry the login.
                    CheckNews(nc_success =>
                    {
                        if (nc_success)
                            Authenticated = true;
                        
                        // Trigger immediately after the server check came back ;)
                        OnPlayerCheck?.Invoke();
                        // The flag is cleared only after the OnPlayerCheck handlers return.
                        _isAutheticating = false;
                    });
                }
                else
                {
                    _isAutheticating = false;
                }
            });
        }

        /// <summary>
        /// Logs PlayFab's generated error report; callers decide separately what to tell their own
        /// callbacks.
        /// </summary>
        private void _OnError(PlayFabError error)
        {
            Debug.LogError(error.GenerateErrorReport());
        }

        private void _OnServerExecutionError(ScriptExecutionError error)
        {
            Debug.LogError($"{error.Message} {error.Message} {error.StackTrace}");
        }



        /// <summary>
        /// Runs a player check from the dev console with no callback; its results show only through
        /// the updated properties.
        /// </summary>
        [DevCon.ConsoleCmd]
        public static void PlayerCheck()
        {
            GameManagers.PlayFab?.CheckPlayerStatus(null);
        }

        /// <summary>
        /// The item key gets an "Item_" prefix, so name "Sword" looks up "Item_Sword". If no item
        /// matches, an empty list is still passed on and replaces the pending loot.
        /// </summary>
        [DevCon.ConsoleCmd]
        public static void GiveItemLoot(string name, int quantity)
        {
            var items = new DispatchItems();

            var key = $"Item_{name}";
            if (GameManagers.Inventory.Database.GetItemInfo(key))
            {
                items.Add(new DispatchItem()
                {
                    info = GameManagers.Inventory.Database.GetItemInfo($"Item_{name}"),
                    quantity = quantity
                });
            }

            GameManagers.PlayFab?.AddLoot(items);
        }


        /// <summary>
        /// Replaces the pending loot and keeps the caller's list object instead of copying it.
        /// </summary>
        public void AddLoot(DispatchItems dispatchItems)
        {
            RemoteLootItems = dispatchItems;
        }
        
        /// <summary>
        /// Runs the action at once when logged in; otherwise it checks Authenticated every frame
        /// and waits as long as it takes.
        /// </summary>
        private IEnumerator _DelayedAuthenticatedCallRoutine(Action onAuthenticated)
        {

            if (Authenticated)
            {
                onAuthenticated?.Invoke();
            }
            else
            {
                yield return new WaitUntil(() => Authenticated);
                onAuthenticated?.Invoke();
            }
        }

        internal static void dud(Inventory.Item item, int quantity)
        {
            if (item.info.usedByRemoteInventory)
                return;
        }
    }
}
