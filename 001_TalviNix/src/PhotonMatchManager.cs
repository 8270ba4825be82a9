/*
 * Keeps the MatchManager state machine in step across a Bolt session, with the server deciding
 * every transition. Peers report readiness for their current state with MatchStateReadyEvent. The
 * server tracks each synced connection's last reported state and its own readiness; only when all
 * of them match does it pick the next state and broadcast it as MatchStateEvent, which clients
 * apply. Connections that join during a late-join state are held apart until they report the
 * current state or the match reaches RESET. The component also relays map selection from the
 * master and pools arena cards that clients send from their inventories.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class PhotonMatchManager : Bolt.GlobalEventListener, IMatchManager
    {
        /// <summary>
        /// EventId of MatchClientMessageEvent for a map pool contribution; matched in
        /// OnEvent(MatchClientMessageEvent).
        /// </summary>
        const int c_mapPoolContributionEvent = 1;
        /// <summary>
        /// Fetched with GetComponent on first access and then cached; Timer works the same way.
        /// </summary>
        public MatchMode         Mode     { get { if (_mode == null) { _mode = GetComponent<MatchMode>(); }     return _mode; } }
        public GameTimer         Timer    { get { if (_timer == null) { _timer = GetComponent<GameTimer>(); }   return _timer; } }

        MatchManager                            _manager;
        /// <summary>
        /// Server side: the last state each synced client reported ready. _CheckReadyClients
        /// requires every entry to equal the current state.
        /// </summary>
        Dictionary<BoltConnection, MatchManager.State>  _syncedConnections;
        /// <summary>
        /// Server side: connections that joined in a late-join state. They are not awaited until
        /// they move into _syncedConnections.
        /// </summary>
        HashSet<BoltConnection>                         _lateJoiningConnections;
        /// <summary>
        /// Set when the server's own MatchStateReadyEvent arrives; cleared after each check that
        /// passes and on RESET.
        /// </summary>
        bool                                    _readySelf;
        Coroutine                               _lateJoinRoutine;
        /// <summary>
        /// Client side: the last state received from the server, or the state from the late-join
        /// accept token.
        /// </summary>
        MatchManager.State                      _serverState;
        /// <summary>
        /// Filled by _SendMapPoolContribution with the local cards it sends, and by
        /// OnEvent(MatchClientMessageEvent) with cards received from other peers.
        /// </summary>
        List<Inventory.ArenaCardInfo>           _additionalMaps;
        /// <summary>
        /// True once a client has connected, so SETUP sends map contributions only when a server
        /// connection exists.
        /// </summary>
        bool                                    _connectionReady;
        MatchMode                               _mode;
        GameTimer                               _timer;
        /// <summary>
        /// Only the server writes this. GetMapSelectionIndex falls back to it when MatchManager has
        /// no selection; it stays -1 until a selection arrives.
        /// </summary>
        int                                     _lastSelectedMapIndex   = -1;
        /// <summary>
        /// Card count at the last contribution; starting at -1 makes the first call send even when
        /// there are no cards.
        /// </summary>
        int                                     _lastMapCount           = -1;

        /// <summary>
        /// Registers this as the global match manager and keeps it across scene loads. Assigning
        /// OnStateChanged replaces any earlier handler on MatchManager, so _OnStateChanged becomes
        /// its only listener.
        /// </summary>
        void Awake()
        {
            _syncedConnections      = new Dictionary<BoltConnection, MatchManager.State>();
            _lateJoiningConnections = new HashSet<BoltConnection>();
            _additionalMaps         = new List<Inventory.ArenaCardInfo>();

            GameManagers.Match = this;
            DontDestroyOnLoad(gameObject);
            _manager            = GetComponent<MatchManager>();
            _manager.OnStateChanged = _OnStateChanged;

            gameObject.AddComponent<PhotonMatchEventsRelay>();
        }

        void OnDestroy()
        {
            // Clears the global reference so nothing reaches a destroyed manager through
            // GameManagers.
            GameManagers.Match = null;
        }

        /// <summary>
        /// Master status comes from the room, not from BoltNetwork.IsServer.
        /// </summary>
        public bool IsMaster()
        {
            return ((PhotonGameRoom)GameManagers.Room).StartedAsMaster;
        }

        /// <summary>
        /// SETUP and DESYNC apply locally on any peer, with no broadcast. Other states change only
        /// on the server, which sends them reliably and in order to all clients and then applies
        /// them. On a client, such a call does nothing.
        /// </summary>
        public void SetState(MatchManager.State state)
        {
            bool localChange = false;
            if (state == MatchManager.State.SETUP || state == MatchManager.State.DESYNC)
            {
                localChange = true;
            }
            else if (BoltNetwork.IsServer)
            {
                localChange = true;
                var evnt = MatchStateEvent.Create(Bolt.GlobalTargets.AllClients, Bolt.ReliabilityModes.ReliableOrdered);
                evnt.State = (int)state;
                evnt.Send();
            }   

            if (localChange)
            {
                _manager.SetState(state);
            }
        }
        public MatchManager.State GetState() { return _manager.state; }
        /// <summary>
        /// Clients return the last state heard from the server, which stays NONE until a
        /// MatchStateEvent or a late-join token sets it.
        /// </summary>
        public MatchManager.State GetStateServer() { if (BoltNetwork.IsServer) { return _manager.state; } return _serverState; }
        public void AddValidTransitions(MatchManager.State state, params MatchManager.State[] nextStates) { _manager.AddStateTransition(state, nextStates); }
        public void AddTransition(MatchManager.State srcState, MatchManager.State dstState) { _manager.AddImmediateTransition(srcState, dstState);}

        /// <summary>
        /// Tells the server this peer is ready. Normally it reports the current state unchanged and
        /// waits for the server's broadcast. When resyncing, or when the state machine's next state
        /// is RESYNC_INIT or RESYNC_LOAD, it switches locally first and reports the new state
        /// instead.
        /// </summary>
        public void NextState()
        {
            var evnt = MatchStateReadyEvent.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);   // Notify to the server that the current machine state is ready and we must update the state machine

            MatchManager.State nextState;
            if (GameManagers.Match.GetState() == MatchManager.State.RESYNC_INIT)        // Special script for reintegrating lateclient
            {
                // The target is the server's state; if none has arrived yet, the state carried in
                // the late-join accept token is used. The resync request for this group is sent a
                // second later by _ResyncRequestCallRoutine.
                LateJoin_ServerAcceptToken acceptToken                  = BoltNetwork.Server.AcceptToken as LateJoin_ServerAcceptToken;
                MatchManager.State         serverState                  = GameManagers.Match.GetStateServer();
                if (serverState == MatchManager.State.NONE)                     serverState = acceptToken.serverState;

                nextState = serverState;
                StartCoroutine(_ResyncRequestCallRoutine(acceptToken.groupId));
            }
            else
            {
                _manager.GetNextState(out nextState);                                       // Set last state to match state machine
            }

            if (nextState == MatchManager.State.RESYNC_LOAD ||                          // Ignore RESYNC data state because watching changes, server take care about data states ;)
                nextState == MatchManager.State.RESYNC_INIT ||
                GameManagers.Match.GetState() == MatchManager.State.RESYNC_INIT)
            {
                _manager.SetState(nextState);
                if (evnt != null)
                {
                    evnt.State = (int)nextState;
                    evnt.Send();
                }
            }
            else
            {
                // Outside resync the state is not changed here; the server advances it once
                // everyone reports this state.
                if (evnt != null)
                {
                    evnt.State = (int)_manager.state;
                    evnt.Send();
                }
            }
        }
        public void AddValidJoinableState(MatchManager.State state, bool lateJoin) { _manager.AddValidJoinableState(state, lateJoin);     }
        public void RemoveValidJoinableState(MatchManager.State state) { _manager.RemoveValidJoinableState(state); }
        public bool IsStateJoinable(MatchManager.State state, out bool lateJoin) { return _manager.IsStateJoinable(state, out lateJoin);  }

        /// <summary>
        /// Callbacks are combined on MatchManager.selectMapCallback; removing one that was never
        /// added leaves the delegate unchanged.
        /// </summary>
        public void AddMapSelectCallback(System.Action<int> callback) { _manager.selectMapCallback += callback; }
        public void RemoveMapSelectCallback(System.Action<int> callback) { _manager.selectMapCallback -= callback; }
        /// <summary>
        /// The master sends the index to the server, which stores and relays it. Any other peer
        /// only sets MatchManager's index locally and sends nothing.
        /// </summary>
        public void SelectMap(int index)
        {
            if (IsMaster())
            {
                var evnt = MatchSelectMapEvent.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
                evnt.Index = index;
                evnt.Send();
            }
            else
            {
                _manager.selectedMapIndex = index;
            }
        }
        public bool IsMapSelected() { return _manager.IsMapSelected(); }

        public string[] GetSelectedMapList()
        {
            // Uses GetMapSelectionIndex, so on the server the remembered index applies when
            // MatchManager has no selection.
            return Mode.GetSelectedScenes(GetMapSelectionIndex());
        }

        public GameMap GetSelectedMapData()
        {
            // Returns null when MatchManager has no selection, so the remembered index is never
            // used here.
            if (_manager.selectedMapIndex != -1)
                return Mode.GetMapData(Assets.SceneManager.Instance.gameScenes[GetMapSelectionIndex()]);
            return null;
        }

        public int GetMapSelectionIndex()
        {
            // Example: after a return to the lobby, MatchManager reads -1, so the server returns
            // the last index it relayed, say 2. Clients have no remembered index and return -1.
            if (_manager.selectedMapIndex == -1)     return _lastSelectedMapIndex;
            return _manager.selectedMapIndex;
        }

        // Events
        event MatchStateChangeHandler _OnStateChangedEvent; 
        /// <summary>
        /// Add removes the handler first, so subscribing the same delegate twice still calls it
        /// once per change.
        /// </summary>
        public event MatchStateChangeHandler OnStateChanged
        {
            add     { _OnStateChangedEvent -= value; _OnStateChangedEvent += value; }
            remove  { _OnStateChangedEvent -= value; }
        }

        public override void OnEvent(MatchStateEvent evnt)
        {
            base.OnEvent(evnt);
            if (evnt.State == (int)MatchManager.State.END)
            {
                if (_lateJoinRoutine != null)
                    StopCoroutine(_lateJoinRoutine);
            }

            // Clients record the broadcast state as the server state and apply it. The server
            // skips this, since SetState has already applied the state there.
            if (!BoltNetwork.IsServer)
            {
                _serverState                        = (MatchManager.State)evnt.State;
                _manager.SetState((MatchManager.State)evnt.State);

                // A late client still resyncing when the match falls back to RESET waits for
                // RESYNC_LOAD to finish, then switches to the lobby game state.
                if ((MatchManager.State)evnt.State == MatchManager.State.RESET)
                {
                    if (_manager.state == MatchManager.State.RESYNC_INIT ||
                        _manager.state == MatchManager.State.RESYNC_LOAD)
                    {
                        StartCoroutine(_LateBackToTheLobbyRoutine());
                    }
                }


            }
        }

        /// <summary>
        /// Server only. A null RaisedBy marks the server's own report and sets _readySelf. A
        /// client's report updates its tracked state through _UpdateClientState, whose result only
        /// picks the log line. Every report then retries the transition.
        /// </summary>
        public override void OnEvent(MatchStateReadyEvent evnt)
        {
            base.OnEvent(evnt);
            if (BoltNetwork.IsServer)
            {
                MatchManager.State readyState = (MatchManager.State)evnt.State;
                if (evnt.RaisedBy != null)
                {
                    if (_UpdateClientState(evnt.RaisedBy, readyState))              Debug.LogWarningFormat("Server: State {0} ready from synced client ", readyState, evnt.RaisedBy);
                    else                                                            Debug.LogWarningFormat("Server: State {0} ready from late join client ", readyState, evnt.RaisedBy);
                }
                else
                {
                    _readySelf = true;
                }

                _CheckNextState(readyState);
            }
        }

        /// <summary>
        /// Advances only when the server is ready, the reported state is the current one and all
        /// synced clients report it. Example: in LOAD with clients A and B, A and the server report
        /// LOAD while B still shows INIT, so nothing happens; B's LOAD report passes the check and
        /// SetState broadcasts. _readySelf is cleared even when there is no next state.
        /// </summary>
        void _CheckNextState(MatchManager.State currentReadyState)
        {
            if (_readySelf && currentReadyState == _manager.state &&                    // All server machine states must be set as ready (all clients are ready and server result is ready)
                                            _CheckReadyClients())                       // All client machine states must be set as ready
            {
                MatchManager.State nextState    = MatchManager.State.NONE;
                if (_manager.GetNextState(out nextState))                               // A new state exists?
                {
                    SetState(nextState);
                }

                _readySelf              = false;
            }
        }

        public override void OnEvent(MatchSelectMapEvent evnt)
        {
            base.OnEvent(evnt);
            // The server relays the index to all other peers; every receiver, the server included,
            // then applies it to MatchManager.
            if (BoltNetwork.IsServer)
            {
                _lastSelectedMapIndex = evnt.Index;             // Keep last selected map Index (this is necessary because when we come back to the lobby we have lost the map selection)
                var selectEvnt      = MatchSelectMapEvent.Create(Bolt.GlobalTargets.Others, Bolt.ReliabilityModes.ReliableOrdered);
                selectEvnt.Index    = evnt.Index;
                selectEvnt.Send();
            }
            _manager.SelectMap(evnt.Index);
        }

        public override void Connected(BoltConnection connection)
        {
            base.Connected(connection);

            // A new connection is tracked only if the current state is joinable. Late joins wait
            // in _lateJoiningConnections; others start as synced at the current state. Connections
            // arriving in a non-joinable state are not awaited by _CheckReadyClients.
            if (BoltNetwork.IsServer)
            {
                bool lateJoin;
                if (GameManagers.Match.IsStateJoinable(GameManagers.Match.GetState(), out lateJoin))
                {
                    if (lateJoin)
                    {
                        if (!_lateJoiningConnections.Contains(connection))
                            _lateJoiningConnections.Add(connection);

                        Debug.LogWarning(connection + " Has joined as LATE JOIN");
                    }
                    else
                    {
                        if (!_syncedConnections.ContainsKey(connection))
                            _syncedConnections.Add(connection, MatchManager.State.NONE);

                        _syncedConnections[connection] = GameManagers.Match.GetState();
                    }
                }
            }
            else
            {
                // A late-join accept token supplies the server state; a normal join sends this
                // client's map cards at once.
                var serverAccepToken = connection.AcceptToken as ServerAcceptToken;
                if (serverAccepToken.IsLateJoin())
                {
                    _serverState = ((LateJoin_ServerAcceptToken)serverAccepToken).serverState;
                }
                else
                {
                    _SendMapPoolContribution();
                }

                _connectionReady = true;
            }
            
        }

        public override void Disconnected(BoltConnection connection)
        {
            base.Disconnected(connection);

            // Dropping the connection and rechecking keeps a departed client from blocking the
            // transition.
            if (BoltNetwork.IsServer)
            {
                if (_syncedConnections.ContainsKey(connection))
                    _syncedConnections.Remove(connection);

                if (_lateJoiningConnections.Contains(connection))
                    _lateJoiningConnections.Remove(connection);

                _CheckNextState(_manager.state);
            }
        }

        public int[] GetNextMapsList()
        {
            // Asks MapList for 4 maps, passing the current selection and the pooled extra cards.
            return MatchMode.MapList.GetRandomMaps(4, GameManagers.Match.GetMapSelectionIndex(), _additionalMaps);
        }

        /// <summary>
        /// On RESET, every late joiner's group is integrated into the room and all late connections
        /// become synced at RESET, so the next transition waits for them. On SETUP, a connected
        /// client resends any new map cards. Subscribers hear of every state change after this
        /// handling.
        /// </summary>
        void _OnStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.RESET)
            {
                _readySelf                      = false;
                var lateJoiners                 = GameManagers.Room.FindPlayers(x => x.IsLateJoiner);
                foreach(var j in lateJoiners)
                {   
                    GameManagers.Room.IntegrateGroup(j.GroupId);
                }    

                foreach(var j in _lateJoiningConnections)
                {
                    if (!_syncedConnections.ContainsKey(j))
                        _syncedConnections.Add(j, MatchManager.State.RESET);
                }

                _lateJoiningConnections.Clear();
            }
            else if (state == MatchManager.State.SETUP)
            {
                if (_connectionReady)
                    _SendMapPoolContribution();
            }
            if (_OnStateChangedEvent != null)   _OnStateChangedEvent(state);
        }

        void _SendMapPoolContribution()
        {
            // Only non-master peers contribute. Example: a first call with 3 cards sends 3 ids and
            // sets _lastMapCount to 3. A later call with 3 cards sends nothing; a call with 4
            // sends only the new id.
            if (!GameManagers.Match.IsMaster())
            {
                var userMaps        = GameManagers.Inventory.GetUserItems().GetItems<Inventory.ItemArenaCard>();
                if (userMaps.Count > _lastMapCount)
                {
                    var cardsToSend     = new List<int>();
                    for (int i = 0; i < userMaps.Count; ++i)
                    {
                        var cardInfo    = userMaps[i].info as Inventory.ArenaCardInfo;
                        if (!_additionalMaps.Contains(cardInfo))
                        {
                            _additionalMaps.Add(cardInfo);
                            cardsToSend.Add(cardInfo.id);
                        }
                    }
                    _lastMapCount   = _additionalMaps.Count;

                    var mapContribEvnt      = MatchClientMessageEvent.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered); 
                    mapContribEvnt.EventId  = c_mapPoolContributionEvent;
                    mapContribEvnt.EventData = IntArrayEventData_PT.Create(new IntArrayEventData(cardsToSend.ToArray()));
                    mapContribEvnt.Send();
                }
            }
        }

        /// <summary>
        /// An empty synced set counts as ready.
        /// </summary>
        bool _CheckReadyClients()
        {
            var matchState = GameManagers.Match.GetState();
            foreach(var cs in _syncedConnections.Values)
            {
                if (cs != matchState)           return false;
            }

            return true;
        }

        /// <summary>
        /// A report of the current state moves a late connection into the synced set, records the
        /// state and returns true. A RESYNC_INIT report starts reintegration of that client's
        /// group. Any other state is ignored and the stored state is left as it was.
        /// </summary>
        bool _UpdateClientState(BoltConnection client, MatchManager.State state)
        {
            bool synced = false;
            if (state == GameManagers.Match.GetState())
            {
                if (_lateJoiningConnections.Contains(client))
                {
                    _lateJoiningConnections.Remove(client);
                    if (!_syncedConnections.ContainsKey(client))
                        _syncedConnections.Add(client, MatchManager.State.NONE);
                }

                if (_syncedConnections.ContainsKey(client))
                    _syncedConnections[client] = state;

                synced = true;
            }
            else if (state == MatchManager.State.RESYNC_INIT)
            {
                var serverAccepToken        = client.AcceptToken as ServerAcceptToken;
                StartCoroutine(_ReitegrationRoutine(serverAccepToken.groupId));
            }

            return synced;
        }

        /// <summary>
        /// Waits until loading finishes, then for the delay below, and gives up if the match has
        /// ended. Otherwise the group joins the room and each member is spawned. Once a member's
        /// entity exists, it is registered with the character manager and gets the late-spawn
        /// effect and a timed invulnerability.
        /// </summary>
        IEnumerator _ReitegrationRoutine(int groupId)
        {
            yield return new WaitWhile(() => { return _manager.state == MatchManager.State.LOAD || _manager.state == MatchManager.State.INIT; });
            yield return new WaitForSecondsRealtime(1.0f);         // the lateclient need some time to get active, we wait that
            if (_manager.state == MatchManager.State.END)
                yield break;
            
            GameManagers.Room.IntegrateGroup(groupId);
            var members = GameManagers.Room.FindPlayers(x => x.GroupId == groupId);
            foreach(var m in members)
            {
                GameManagers.Characters.SpawnCharacter(m, null, (PlayerEntity e)=> 
                                                    { ((PhotonCharacterManager)GameManagers.Characters).SpawnPlayerEntity(e); 

                                                        StartCoroutine(_LateSpawnFx(e.AvatarState));
                                                        e.AvatarState.SetInvulnerabilityForTime(7);
                                                    });
            }
            
        }

        /// <summary>
        /// WaitForSeconds follows Time.timeScale, unlike the realtime waits elsewhere here. When
        /// the wait ends, the effect plays for everyone at the avatar's position.
        /// </summary>
        IEnumerator _LateSpawnFx(AvatarState avatarState)
        {
            yield return new WaitForSeconds(4);
            int fxId;
            var fxData      = new GameFxManager.PlayFxData(avatarState.Id, new Vector3[]{ avatarState.transform.position});
            GameManagers.Fx.Play(FxTarget.Everyone, (int)GameManagers.Fx.lateJoin, fxData, out fxId);
        }

        /// <summary>
        /// Waits out RESYNC_LOAD so the lobby is not entered while resync data is still loading.
        /// </summary>
        IEnumerator _LateBackToTheLobbyRoutine()
        {
            yield return new WaitWhile(() => { return _manager.state == MatchManager.State.RESYNC_LOAD; });
            Game.GameState<GameStateLobby>.Activate();
        }

        IEnumerator _ResyncRequestCallRoutine(int groupId)
        {
            yield return new WaitForSecondsRealtime(1.0f);                 // The server need time to reintegrate lateclient, we wait that
            var resyncEvent                         = GameResyncRequestEvent.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            resyncEvent.GroupId                     = groupId;
            resyncEvent.Send();

        }

        /// <summary>
        /// Hands the resync request to the local event system as ResReq, carrying the group id.
        /// </summary>
        public override void OnEvent(GameResyncRequestEvent evnt)
        {
            base.OnEvent(evnt);
            GameManagers.Events.Trigger("ResReq", new IntEventData(evnt.GroupId));
        }

        /// <summary>
        /// Adds each received card id that resolves to an arena card, is not in the local inventory
        /// and is not already pooled. Ids of other item types are skipped.
        /// </summary>
        public override void OnEvent(MatchClientMessageEvent evnt)
        {
            base.OnEvent(evnt);

            switch(evnt.EventId)
            {
                case c_mapPoolContributionEvent:                // we provide one or more maps from our inventory to the server
                    if (evnt.EventData as IntArrayEventData_PT != null)
                    {
                        var content = evnt.EventData as IntArrayEventData_PT;
                        for (int i = 0; i < content.data.Length; ++i)
                        {
                            var contrib         = content.data[i];
                            var itemInfo        = GameManagers.Inventory.Database.GetItemInfo(contrib) as Inventory.ArenaCardInfo;
                            if (itemInfo       != null && GameManagers.Inventory.GetUserItems().GetItem(itemInfo) == null &&           // Only add Cards from other Inventories not in our own
                                            !_additionalMaps.Contains(itemInfo))
                            {
                                _additionalMaps.Add(itemInfo);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the live list, so any change the caller makes alters the pool.
        /// </summary>
        public List<Inventory.ArenaCardInfo> GetAdditionalMapList()
        {
            return _additionalMaps;
        }
    }
}
