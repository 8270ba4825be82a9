/*
 * Simulates fake online activity: a list of made-up servers for the match list and, once one is
 * selected, made-up player groups that fill its room. With MimicsEnabled false, StartMimics runs
 * _MimicMatchRoutine, which ages fake servers in and out of a per-region table and publishes them
 * to the match list menu and OnMimicServersUpdate. With it true, _MimicPlayerRefreshRoutine waits
 * for SelectMimicServer and splits the server's occupied slots into MimicCouchData groups that
 * join the room; Update then ticks OnMimicPlayerUpdate for the players' actions. StopMimics raises
 * OnDisposeMimics so subscribers detach, then drops listeners and state.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.DevCon;
using TalviNix.Inventory;
using TalviNix.Serialization;
using TalviNix.UI;
using TalviNix.Network;
using UnityEngine;

namespace TalviNix.Mimics
{
    public class MimicsManager : MonoBehaviour
    {
        [Header("Player mimic parameters")] 
        public float playerUpdateTime = 0.1f;

        [Header("Server mimic parameters")] 
        public AnimationCurve serversCountCurve;
        public List<ServerMimicBehavior> serverMimicBehaviors;

        /// <summary>
        /// These are static, so the region tables and the published list outlive this component and
        /// are shared by all instances. Both are created only by _MimicMatchRoutine, which must
        /// have started before any GetRegional call.
        /// </summary>
        private static Dictionary<string, MimicRegionData> _regionMimics;
        private static List<MimicServerData> _mimicServers;
        public float serverStartWaitTime = 1f;
        public float serverUpdateTime = 0.2f;
        
        public bool MimicsEnabled { get; set; }
        public string MimicHostMoniker { get; set; }
        
        private bool _updatesActive;
        
        /// <summary>
        /// Replaced with a new list each time the player routine starts, and nulled by StopMimics.
        /// </summary>
        private List<MimicCouchData> _mimicCouches;

        private MimicServerData _selectedMimicServer;

        private Coroutine _serverRefreshRoutine;
        private Coroutine _playerRefreshRoutine;

        /// <summary>
        /// Counts down in Update and starts at 0.5, so the first tick comes half a second after
        /// updating begins.
        /// </summary>
        private float _updateDelayRemaining = 0.5f;

        public event System.Action OnMimicPlayerUpdate;
        public event System.Action OnDisposeMimics;
        public event System.Action OnMimicServerConnectRefuse;

        public event System.Action<List<MimicServerData>> OnMimicServersUpdate;

        /// <summary>
        /// Created on first request and not cleared by StopMimics, so a couch name keeps its
        /// customization across sessions.
        /// </summary>
        private Dictionary<string, MimicCustomizationData> _mimicCustomizations;

        void Awake()
        {
            // Registers itself as the shared mimics manager and survives scene loads, so couches
            // and actions can reach it through GameManagers.
            GameManagers.Mimics = this;
            DevConsole.Instance.RegisterProvider(this);
            DontDestroyOnLoad(gameObject);
        }

        public void StartMimics()
        {
            // MimicsEnabled chooses which routine runs; a routine of the same kind that is already
            // running is stopped first, so two copies never run.
            if (MimicsEnabled)
            {
                if(_playerRefreshRoutine != null)
                    StopCoroutine(_playerRefreshRoutine);
                _playerRefreshRoutine = StartCoroutine(_MimicPlayerRefreshRoutine());
            }
            else
            {
                if(_serverRefreshRoutine != null)
                    StopCoroutine(_serverRefreshRoutine);
                _serverRefreshRoutine = StartCoroutine(_MimicMatchRoutine());
            }
        }
        
        public void StopMimics()
        {
            // Subscribers are told to dispose before the events are cleared; nulling first would
            // leave their actions still subscribed to the match state.
            OnDisposeMimics?.Invoke();
            OnMimicPlayerUpdate = null;
            OnDisposeMimics = null;
            _mimicCouches = null;
            _selectedMimicServer = null;
            MimicsEnabled = false;

            if(_serverRefreshRoutine != null)
                StopCoroutine(_serverRefreshRoutine);
            
            if(_playerRefreshRoutine != null)
                StopCoroutine(_playerRefreshRoutine);
        }

        public void AbortMimicServerJoin()
        {
            OnMimicServerConnectRefuse?.Invoke();
        }
        
        // Update is called once per frame
        void Update()
        {
            // Ticks are skipped only when updates are inactive and a server is selected; with no
            // server selected, the timer keeps running.
            if (!_updatesActive)
                if (_selectedMimicServer != null)
                    return;

            // With playerUpdateTime at 0.1, the event fires about every 0.1 seconds, give or take
            // a frame, because leftover time is discarded on reset.
            if (_updateDelayRemaining > 0f)
            {
                _updateDelayRemaining -= Time.deltaTime;
                return;
            }
            _updateDelayRemaining = playerUpdateTime;
            OnMimicPlayerUpdate?.Invoke();
        }

        /// <summary>
        /// Player updates are suspended during PLAY and END, and run in every other state (the
        /// lobby and the vote, where the mimics' behaviours act).
        /// </summary>
        private void Match_OnStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                case MatchManager.State.END:
                    _updatesActive = false;
                    break;
                default:
                    _updatesActive = true;
                    break;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers that add or remove entries change the region's
        /// stored table.
        /// </summary>
        public Dictionary<MimicServerData, float> GetRegionalMimicServerTable(string regionCode)
        {
            var regionMimicData = GetRegionalMimicData(regionCode);
            return regionMimicData.regionMimicServers;
        }

        public int GetRegionalMimicServerCount(string regionCode)
        {
            var regionMimicData = GetRegionalMimicData(regionCode);
            return regionMimicData.serversCount;
        }

        public MimicRegionData GetRegionalMimicData(string regionCode)
        {
            _regionMimics.TryGetValue(regionCode, out var timestampsData);
            if (timestampsData != null)
                return timestampsData;

            // An empty region code gets a target of 0 servers. Otherwise the curve is sampled at a
            // random point from 0 to 1 and floored, so a curve value of 3.7 gives 3.
            timestampsData = new MimicRegionData()
            {
                serversCount = string.IsNullOrEmpty(regionCode)
                    ? 0
                    : (int)Mathf.Floor(serversCountCurve.Evaluate(UnityEngine.Random.value)),
                regionMimicServers = new Dictionary<MimicServerData, float>()
            };
            _regionMimics.Add(regionCode, timestampsData);

            return timestampsData;
        }
        
        public void SelectMimicServer(MimicServerData mimicServer)
        {
            _selectedMimicServer = mimicServer;
        }

        public MimicCustomizationData GetMimicCustomization(string couchName)
        {
            // Customizations need the selected server's behaviour, so none are made before a
            // selection.
            if (_selectedMimicServer == null)
                return null;
            
            if(_mimicCustomizations == null)
                _mimicCustomizations = new Dictionary<string, MimicCustomizationData>();
            _mimicCustomizations.TryGetValue(couchName, out var cusData);
            if (cusData == null)
            {
                // The behaviour is taken from the server selected at first request; later calls
                // for the same name reuse that object.
                cusData = new MimicCustomizationData(couchName, _selectedMimicServer.Behavior);
                _mimicCustomizations.Add(couchName, cusData);
            }

            return cusData;
        }
        
        IEnumerator _MimicPlayerRefreshRoutine()
        {
            _mimicCouches = new List<MimicCouchData>();
            // The host couch needs the chosen server's slot count and behaviour, so nothing is
            // built until a server is selected.
            yield return new WaitUntil(() => _selectedMimicServer != null);

            if (GameManagers.ModeManager.IsOnlineMode())
            {
                // When online, groups are added only once the room reports that it started as
                // master.
                yield return new WaitUntil(() => (GameManagers.Room as IOnlineGameRoomManager).StartedAsMaster);
            }
            
            var joinedPlayers = _selectedMimicServer.OccupiedSlots;
            
            // Unity's int Range excludes its upper bound, so with 6 occupied slots the host group
            // gets 1 to 5, leaving at least one player for the other groups. The couch may clamp
            // itself to a smaller size.
            var playerAmount = Random.Range(1, _selectedMimicServer.OccupiedSlots);
            var hostCouch = new MimicCouchData(_selectedMimicServer.Behavior, true, playerAmount);
            _mimicCouches.Add(hostCouch);
            joinedPlayers -= playerAmount;

            // The host joins only after the room is ready; the loop below adds the remaining
            // groups straight after.
            yield return new WaitUntil(() => GameManagers.Room.IsReady());
            hostCouch.JoinRoom();

            // joinedPlayers is the number of players still to place. With 6 occupied and a host
            // of 2, 4 remain and the next group is drawn from Range(1, 5), which gives 1 to 4.
            // Only the host group is kept in _mimicCouches.
            while (joinedPlayers > 0)
            {
                playerAmount = Random.Range(1, joinedPlayers + 1);
                var mimicCouch = new MimicCouchData(_selectedMimicServer.Behavior, false, playerAmount);
                mimicCouch.JoinRoom();
                joinedPlayers -= playerAmount;
            }

            // Enables Update ticks so the actions start working, then waits one frame before the
            // bot fill.
            _updatesActive = true;
            yield return null;
            
            // Fills every slot still empty after the mimic groups joined with bots, bosses first,
            // at the mode's AI levels.
            if (MatchMode.Parameters.AutobotsEnabled())
            {
                var emptySlots = GameManagers.Room.GetSlotsCount(s => s.player == null && s.Faction == PlayerFaction.BOSS);
                for (int i = 0; i < emptySlots; i++)
                {
                    GameManagers.Room.AddBotPlayer(PlayerFaction.BOSS, MatchMode.Parameters.bossAiLevel, false);
                }
                emptySlots = GameManagers.Room.GetSlotsCount(s => s.player == null && s.Faction == PlayerFaction.HERO);
                for (int i = 0; i < emptySlots; i++)
                {
                    GameManagers.Room.AddBotPlayer(PlayerFaction.HERO, MatchMode.Parameters.heroAiLevel, false);
                }
            }
            
            // Subscribed last, so the PLAY/END suspension applies only once the room is populated.
            GameManagers.Match.OnStateChanged += Match_OnStateChanged;
        }
        
        IEnumerator _MimicMatchRoutine()
        {
            _regionMimics ??= new Dictionary<string, MimicRegionData>();
            _mimicServers ??= new List<MimicServerData>();
            
            bool isDirty = false;
            bool wasDirty = true;
                            
            PhotonConnectionManager serverFinder = PhotonConnectionManager.Instance;

            // Half the start wait comes before the network check and half after it, for example
            // 0.5 s each with the default of 1 s.
            yield return new WaitForSeconds(serverStartWaitTime * 0.5f);
                
            yield return new WaitUntil(() => serverFinder.IsNetworkReady());

            yield return new WaitForSeconds(serverStartWaitTime * 0.5f);
                
            // Each pass makes at most one change to the table, either removing one expired server
            // or adding one. Changing a dictionary while enumerating it would throw, so the break
            // after each change ends the enumeration.
            while (serverFinder.IsNetworkReady())
            {
                isDirty = false;
                foreach (var serverTimestamp in GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()))
                {
                    // A server expires once it is older than refreshAfterSeconds; after that it
                    // leaves with probability 1 - spawnChance on each pass. A removal also
                    // re-rolls the region's target count.
                    if (Time.time - serverTimestamp.Value > serverTimestamp.Key.Behavior.refreshAfterSeconds &&
                        Random.value < 1f - serverTimestamp.Key.Behavior.spawnChance)
                    {
                        var regionData = GetRegionalMimicData(serverFinder.GetCurrentRegion());
                        regionData.serversCount =
                            (int)Mathf.Floor(serversCountCurve.Evaluate(UnityEngine.Random.value));
                        regionData.regionMimicServers.Remove(serverTimestamp.Key);
                        isDirty = true;
                        break;
                    }

                    bool couldSpawnNew = false;
                    // While the table holds fewer servers than the target, each configured
                    // behaviour rolls once per entry whose behaviour differs from it. It adds a
                    // server on the first roll that succeeds with probability spawnChance, so a
                    // behaviour that every entry already has is never added here.
                    if (GetRegionalMimicServerCount(serverFinder.GetCurrentRegion()) >
                        GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()).Count)
                    {
                        foreach (ServerMimicBehavior serverMimicBehavior in serverMimicBehaviors)
                        {
                            foreach (var serverData in GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()))
                            {
                                if (serverData.Key.Behavior != serverMimicBehavior &&
                                    Random.value > 1f - serverMimicBehavior.spawnChance)
                                {
                                    var newServerData = new MimicServerData(serverMimicBehavior);
                                    GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()).Add(newServerData,
                                        Time.time);
                                    isDirty = true;
                                    couldSpawnNew = true;
                                    break;
                                }
                            }

                            if (couldSpawnNew)
                                break;
                        }
                    }

                    if (couldSpawnNew)
                        break;
                }

                // The checks above run only inside the foreach, so an empty table is seeded with
                // one server of a random behaviour to get them going.
                if (GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()).Count == 0)
                {
                    GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()).Add(
                        new MimicServerData(serverMimicBehaviors[Random.Range(0, serverMimicBehaviors.Count)]),
                        Time.time);
                    isDirty = true;
                }


                yield return new WaitForSeconds(serverUpdateTime);

                // The list is refreshed only while the match list menu is open; otherwise the loop
                // pauses here.
                yield return new WaitUntil(() => Menu<MatchListMenu>.IsOpen());
                    
                // Publishing waits for a pass with no change, so a burst of edits reaches the menu
                // as one update. wasDirty starts true, so the first quiet pass publishes the
                // initial list.
                if (isDirty)
                {
                    wasDirty = true;
                    continue;
                }

                if (wasDirty)
                {
                    // The same list instance is cleared and refilled, so anyone holding the list
                    // from an earlier OnMimicServersUpdate sees the new contents.
                    _mimicServers.Clear();
                    foreach (var registerPair in GetRegionalMimicServerTable(serverFinder.GetCurrentRegion()))
                    {
                        _mimicServers.Add(registerPair.Key);
                    }

                    if (Menu<MatchListMenu>.Instance) 
                        Menu<MatchListMenu>.Instance.UpdateMatches(_mimicServers);
                    OnMimicServersUpdate?.Invoke(_mimicServers);
                    wasDirty = false;
                }
            }
        }

        /// <summary>
        /// Per-region state: serversCount is the target number of fake servers, and
        /// regionMimicServers maps each server to the Time.time it was added, which drives expiry.
        /// </summary>
        public class MimicRegionData
        {
            public int serversCount;
            public Dictionary<MimicServerData, float> regionMimicServers;
        }
    }

    public class MimicPlayerData
    {
        private List<PlayerActionBase> _actions;

        public bool Active { get; set; }
        public IGameRoomPlayer RoomPlayer { get; set; }
        public MimicCouchData Couch { get; set; }
        public PlayerDescription Description { get; set; }
        public MimicCustomizationData Customization { get; set; }

        public void AddMimicBehavior(PlayerMimicBehaviorBase playerMimicBehavior)
        {
            if (_actions == null)
                _actions = new List<PlayerActionBase>();

            PlayerActionBase action = playerMimicBehavior.GetAction(this);
            _actions.Add(action);
        }
    }
    
    /// <summary>
    /// A group of mimic players that share one name and one customization and join the room as a
    /// single group.
    /// </summary>
    public class MimicCouchData
    {
        private bool _joined;
        private List<MimicPlayerData> _mimicPlayers;
        private HashSet<PlayerMimicBehaviorBase> _usedBehaviors;

        public bool HostingCouch { get; protected set; }
        public int GroupId { get; protected set; }
        public int CouchSize { get; protected set; }
        public ServerMimicBehavior Behavior { get; protected set; }
        public string CouchMoniker { get; protected set; }
            
        public MimicCouchData(ServerMimicBehavior mimicBehavior, bool host, int maxAvailableSlots)
        {
            Behavior = mimicBehavior;
            HostingCouch = host;
            // The random size is clamped to 1..maxAvailableSlots. With min 1, max 4 (exclusive)
            // and 2 slots available, the size is 1 or 2.
            CouchSize = Mathf.Clamp(Random.Range(mimicBehavior.minPlayerCount, mimicBehavior.maxPlayerCount), 1,
                maxAvailableSlots);
            CouchMoniker = HostingCouch ? GameManagers.Mimics.MimicHostMoniker : LocalizationManager.Instance.GetRandomUsername();
            _usedBehaviors = new HashSet<PlayerMimicBehaviorBase>();
            _mimicPlayers = new List<MimicPlayerData>();
            // Every player in the couch shares this object, keyed by the moniker; it is null when
            // no server is selected.
            MimicCustomizationData mimicCustomizationData= GameManagers.Mimics.GetMimicCustomization(CouchMoniker);
            
            for (int i = 0; i < CouchSize; i++)
            {
                var playerDescription = new PlayerDescription()
                {
                    aiLevel = Behavior.aiLevel,
                    isMimic = true,
                    localId = i,
                    name = CouchMoniker
                };

                var mimicData = new MimicPlayerData()
                {
                    Description = playerDescription,
                    Couch = this,
                    Customization = mimicCustomizationData
                };

                // A unique behaviour goes only to the first player of the couch; the others are
                // given to every player.
                for (int j = 0; j < mimicBehavior.playerBehaviors.Count; j++)
                {
                    if(!mimicBehavior.playerBehaviors[j].IsUnique() || !_usedBehaviors.Contains(mimicBehavior.playerBehaviors[j]))
                        mimicData.AddMimicBehavior(mimicBehavior.playerBehaviors[j]);
                    
                    if (!_usedBehaviors.Contains(mimicBehavior.playerBehaviors[j]))
                        _usedBehaviors.Add(mimicBehavior.playerBehaviors[j]);
                }
                
                _mimicPlayers.Add(mimicData);
            }
        }

        public void JoinRoom()
        {
            if (_joined)
                return;

            _joined = true;
            // Guarded by _joined, so a couch adds its group to the room at most once; LeaveRoom
            // uses the returned id.
            GroupId = GameManagers.Room.AddGroup(-1, CouchMoniker, CouchSize);
        }

        public void LeaveRoom()
        {
            // The host couch stays in the room; only guest couches that have joined are removed.
            if (HostingCouch)
                return;
            
            if (!_joined)
                return;

            _joined = false;
            GameManagers.Room.RemoveGroup(GroupId);
        }
    }
    
    /// <summary>
    /// A fake listing: a random host name, a player count from the behaviour's range, and a token
    /// describing an open public host of the behaviour's game mode.
    /// </summary>
    public class MimicServerData
    {
        public string HostingName { get; protected set; }
        public GameModeInfo ModeItem { get; protected set; }
        public BSONProtocolToken ProtocolToken { get; protected set; }
        public ServerMimicBehavior Behavior { get; protected set; }
        public int OccupiedSlots { get; protected set; }
        public MimicServerData(ServerMimicBehavior serverMimicBehavior)
        {
            HostingName = LocalizationManager.Instance.GetRandomUsername();
            ModeItem = serverMimicBehavior.gameMode as GameModeInfo;
            OccupiedSlots = Random.Range(serverMimicBehavior.minPlayerCount, serverMimicBehavior.maxPlayerCount);
            var protocolToken = new BSONProtocolToken();
            protocolToken.AddProperty(HostTokenProperties.c_HostOpen, true);
            protocolToken.AddProperty(HostTokenProperties.c_HostName, HostingName);
            protocolToken.AddProperty(HostTokenProperties.c_HostModeId, serverMimicBehavior.gameMode.id);
            var modeInfo = serverMimicBehavior.gameMode as GameModeInfo;
            // Available slots are the mode's slot count minus the occupied ones, for example 8 - 5
            // = 3.
            protocolToken.AddProperty(HostTokenProperties.c_HostAvailableSlots, modeInfo.roomSlotInfos.Length - OccupiedSlots);
            protocolToken.AddProperty(HostTokenProperties.c_HostMaxSlots, modeInfo.roomSlotInfos.Length);
            protocolToken.AddProperty(HostTokenProperties.c_HostCustom, modeInfo.custom);
            protocolToken.AddProperty(HostTokenProperties.c_HostPrivate, false);
            ProtocolToken = protocolToken;
            Behavior = serverMimicBehavior;
        }
    }
}
