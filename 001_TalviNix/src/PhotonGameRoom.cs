using System.Collections;
using System.Collections.Generic;
using Bolt;
using Bolt.Matchmaking;
using Bolt.Utils;
using TalviNix.CustomParameters;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.Progression;
using TalviNix.UI;
using UdpKit;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Registered as the global room manager and kept across scene loads; one instance is expected
    /// per GameObject that also carries a GameRoom component.
    /// </summary>
    public class PhotonGameRoom : GlobalEventListener, IGameRoomManager, IOnlineGameRoomManager
    {
        /// <summary>
        /// Set to true only by CreateGame and to false by FindGame and JoinGame; it picks the
        /// server or client teardown in Shutdown, limits join and leave notices in the events panel
        /// to the host, and lets the host treat mimic players as local in IsLocal.
        /// </summary>
        public bool StartedAsMaster { get; protected set; }

        public int AvailableSlots => _gameRoom.AvailableSlots();

        /// <summary>
        /// Localization keys that are passed to RoomEventsPanel.AddEvent together with the moniker
        /// of the group that joined or left.
        /// </summary>
        public string joinLocalizedId = "online_event_join";
        public string leaveLocalizedId = "online_event_leave";
        
        public float networkDownWait = 2f;

        private bool _abortSearch;
        private string _roomName = "";

        /// <summary>
        /// Set whenever data shown in the published session may have changed: a human joins or
        /// leaves, a client connects or disconnects, the match state changes, or SetRoomDataDirty
        /// is called. Only _UpdateRoomToken reads and clears it, and that coroutine runs only on
        /// the server.
        /// </summary>
        private bool _roomDataDirty;

        private bool _abortRoom;
        private bool _shutdownInProgress;

        /// <summary>
        /// Client-only table of join requests still waiting for an answer, keyed by the player's
        /// local id. It is created in Start only when not running as server, so it stays null on
        /// the server, where no code path reads it. An entry is added when the join event is sent
        /// and removed when the server rejects it or echoes the player back.
        /// </summary>
        private Dictionary<int, PlayerDescription> _clientJoinRequests;

        private GameRoom _gameRoom;
        
        /// <summary>
        /// Wiring happens in Awake rather than Start so that GameRoom callbacks and connection
        /// callbacks are hooked before any other Start or network event can fire.
        /// </summary>
        private void Awake()
        {
            GameManagers.Room = this;
            
            DontDestroyOnLoad(gameObject);

            _abortSearch = false;

            // GameRoom must sit on the same GameObject; if it is missing, the subscriptions below
            // throw a NullReferenceException.
            _gameRoom = GetComponent<GameRoom>();
            
            // Every GameRoom callback goes through a private handler that may first send network
            // events on the server before re-raising this class's public event of the same kind.
            _gameRoom.OnPlayerJoin += _OnPlayerJoin;
            _gameRoom.OnPlayerLeave += _OnPlayerLeave;
            _gameRoom.OnPlayerReadyChange += _OnPlayerReadyChange;
            _gameRoom.OnPlayerVoteChange += _OnPlayerVoteChange;
            _gameRoom.OnGroupJoin += _OnGroupJoin;
            _gameRoom.OnGroupLeave += _OnGroupLeave;
            _gameRoom.OnSlotSwap += _OnSlotSwap;

            // These two subscriptions are removed again in Shutdown, so after a shutdown this
            // object no longer reacts to connection success or loss.
            PhotonConnectionManager.Instance.OnJoinGameSuccess += OnConnected;
            PhotonConnectionManager.Instance.OnDisconnected += OnDisconnected;
        }

        /// <summary>
        /// The server creates a public platform lobby sized to the full slot count and starts
        /// publishing session data; a client instead prepares its pending-request table. Both sides
        /// then enter the lobby game state.
        /// </summary>
        private void Start()
        {
            if (BoltNetwork.IsServer)
            {
                PlatformManager.Instance.Network.CreateLobby(PlatformNetwork.LobbyPrivacyType.Public, _gameRoom.slots.Count);
                StartCoroutine(_UpdateRoomToken());
            }
            else
            {
                _clientJoinRequests = new Dictionary<int, PlayerDescription>();
            }

            Game.GameState<GameStateLobby>.Activate();
        }

        private void OnDestroy()
        {
            // Clears the global registry so later lookups of GameManagers.Room see null rather
            // than a destroyed object.
            GameManagers.Room = null;
        }

        public int Identifier()
        {
            // A result of -1 means this peer has no group yet; IsReady relies on that value.
            return _gameRoom.LocalGroupId();
        }

        public void ConfigureSlots(GameRoom.RoomSlotInfo[] roomSlotInfos)
        {
            _gameRoom.ConfigureSlots(roomSlotInfos);
        }
        
        public int LocallyJoinedCount => _gameRoom.LocallyJoinedCount();
        
        /// <summary>
        /// The room name is the device's unique identifier with a day-and-time suffix appended.
        /// Hosting always creates the host's own group with id 0 and a couch size of 1 through
        /// _CouchHostCallback.
        /// </summary>
        public void CreateGame()
        {
            _roomName = SystemInfo.deviceUniqueIdentifier + System.DateTime.Now.ToString(".dd.HHmm");
            StartedAsMaster = true;

            _CouchHostCallback(1);
        }

        /// <summary>
        /// No group is added here; a client gets its group id only from the server's accept token,
        /// and OnConnected adds it.
        /// </summary>
        public void FindGame()
        {
            StartedAsMaster = false;
            
            _CouchJoinCallback(1);
        }

        public void JoinGame(PlatformNetwork.Lobby lobby)
        {
            StartedAsMaster = false;
            
            _CouchJoinCallback(1);
        }

        /// <summary>
        /// Coroutines stop first so _UpdateRoomToken cannot republish the session while the
        /// connection is being torn down. The handlers are unsubscribed before the Bolt shutdown,
        /// so any disconnect raised by that shutdown does not reach OnDisconnected and does not
        /// open the disconnect menu.
        /// </summary>
        public void Shutdown()
        {
            StopAllCoroutines();
            
            PhotonConnectionManager.Instance.OnJoinGameSuccess -= OnConnected;
            PhotonConnectionManager.Instance.OnDisconnected -= OnDisconnected;
            
            PlatformManager.Instance.Network.LeaveLobby();

            if (StartedAsMaster)
            {
                PhotonConnectionManager.Instance.ShutdownBoltServer();
            }
            else
            {
                PhotonConnectionManager.Instance.ShutdownBoltClient();
            }
            
            EventProtocolTokenFactory.Reset();

            // Mimics run only while enabled, so they are stopped only in that case.
            if (GameManagers.Mimics.MimicsEnabled)
            {
                GameManagers.Mimics.StopMimics();
            }

            // The room name is cleared here and set again by the next CreateGame.
            _roomName = "";
        }

        /// <summary>
        /// A request for one player to enter the room. On the server it goes straight to
        /// GameRoom.JoinRequest; on a client it is sent to the server, which later answers with a
        /// RoomPlayerAddedEvent or a RoomPlayerJoinRejectEvent.
        /// </summary>
        public void PlayerJoin(
            PlayerDescription playerDescription, 
            PlayerFaction faction, 
            int groupId = -1, 
            CharacterDescription characterDescription = null, 
            CustomizationConfig customization = null)
        {
            // The caller's description object is changed in place: an empty name is replaced with
            // one that GameRoom generates for the given group.
            if (string.IsNullOrEmpty(playerDescription.name))
            {
                playerDescription.name = _gameRoom.CreatePlayerName(groupId);
            }

            if (BoltNetwork.IsServer)
            {
                _gameRoom.JoinRequest(playerDescription, faction, groupId, characterDescription, customization, false);
            }
            else if (!_clientJoinRequests.ContainsKey(playerDescription.localId))
            {
                // A client sends at most one request per local id at a time. Further calls with
                // the same id are ignored until the entry is cleared by a reject or by the
                // server's echo of the player.
                RoomPlayerJoinEvent evnt = RoomPlayerJoinEvent.Create(GlobalTargets.OnlyServer);
                evnt.Name = playerDescription.name;
                evnt.Faction = (int) faction;
                evnt.LocalId = playerDescription.localId;
                // The null-conditional leaves the id null when no such manager is registered.
                evnt.PlayFabId = GameManagers.PlayFab?.GetLocalPlayFabID();

                // When no character is given, a default description for the faction is created
                // with index 0.
                CharacterDescription c = characterDescription ?? 
                                         GameManagers.Characters.CreateDescription(faction, 0);
                
                evnt.Character = new CharacterDescriptionToken
                {
                    avatarId = c.avatarId, 
                    gadgetId = c.gadgetId, 
                    abilityFlags = c.abilityFlags
                };
                
                // On the client path the customization always comes from the progression config
                // for this faction and avatar.
                CustomizationConfig custom = ProgressionManager.GetCurrentConfig(faction, c.avatarId);
                
                evnt.Customization = new CustomizationConfigToken
                {
                    elementIds = BoltUtils.CloneArray(custom.elementIds)
                };
                
                evnt.Send();

                // The entry is added only after sending; the ContainsKey check above ensures this
                // Add never meets a duplicate key.
                _clientJoinRequests.Add(playerDescription.localId, playerDescription);
            }
        }

        /// <summary>
        /// On a client the server receives the group and local id and acts only if the sender owns
        /// that group (see _IsRaisedByGroup).
        /// </summary>
        public void PlayerLeave(IGameRoomPlayer player)
        {
            if (BoltNetwork.IsServer)
            {
                _gameRoom.Leave(player, false);
            }
            else
            {
                RoomPlayerLeaveEvent evnt = RoomPlayerLeaveEvent.Create(GlobalTargets.OnlyServer);
                evnt.GroupId = player.GroupId;
                evnt.LocalId = player.Description.localId;
                evnt.Send();
            }
        }

        /// <summary>
        /// Bots are added only on the server, and calls on a client do nothing. Passing group -1
        /// and no character or customization leaves those choices to GameRoom.JoinRequest.
        /// </summary>
        public void AddBotPlayer(PlayerFaction faction, int level, bool lateJoiner)
        {
            if (BoltNetwork.IsServer)
            {
                PlayerDescription description = new PlayerDescription
                {
                    aiLevel = level
                };
                
                _gameRoom.JoinRequest(description, faction, -1, null, null, lateJoiner);
            }
        }

        /// <summary>
        /// Same as the faction overload, except the bot's faction and character come from the
        /// playable description.
        /// </summary>
        public void AddBotPlayer(PlayableCharacterDescription description, int level, bool lateJoiner)
        {
            if (BoltNetwork.IsServer)
            {
                PlayerDescription pd = new PlayerDescription
                {
                    aiLevel = level
                };
                
                _gameRoom.JoinRequest(pd, description.faction, -1, description.characterDescription, null, lateJoiner);
            }
        }

        /// <summary>
        /// Removes the first bot that matches the faction. With excludeLocked true, bots in slots
        /// reserved for bots are kept: for example, if the only matching bot sits in an onlyForBots
        /// slot, nothing is removed.
        /// </summary>
        public void RemoveBotPlayer(PlayerFaction faction, bool excludeLocked = false)
        {
            if (BoltNetwork.IsServer)
            {
                GameRoom.PlayerSlot pos = _gameRoom.FindPlayerSlot(s => 
                    s.player != null && s.player.IsBot() && s.Slot.Faction == faction && (!excludeLocked || !s.Slot.onlyForBots));

                if (pos != null) _gameRoom.Leave(pos.player, false);
            }
        }

        /// <summary>
        /// Looks only among players that FindLocalPlayer returns and removes the first bot in the
        /// given slot, or does nothing if none is found.
        /// </summary>
        public void RemoveBotPlayer(int slotId)
        {
            IGameRoomPlayer pos = _gameRoom.FindLocalPlayer(p => p.IsBot() && p.SlotId == slotId);

            if (pos != null) _gameRoom.Leave(pos, false);
        }

        public void RemoveBotPlayer(string name)
        {
            // The name comparison uses string.Equals, so it is exact and case-sensitive.
            IGameRoomPlayer pos = _gameRoom.FindLocalPlayer(p => p.IsBot() && p.Description.name.Equals(name));
            
            if (pos != null) _gameRoom.Leave(pos, false);
        }

        /// <summary>
        /// Readiness is never set locally; even on the host the request goes to the server, which
        /// rebroadcasts a RoomPlayerReadyUpdateEvent, and every peer including the sender applies
        /// it in that handler.
        /// </summary>
        public void SetPlayerReady(IGameRoomPlayer player, bool ready)
        {
            RoomPlayerReadyEvent evnt = RoomPlayerReadyEvent.Create(GlobalTargets.OnlyServer);
            evnt.GroupId = player.GroupId;
            evnt.LocalId = player.Description.localId;
            evnt.Ready = ready;
            evnt.Send();
        }

        /// <summary>
        /// Follows the same round trip as SetPlayerReady: the server turns the vote into a
        /// RoomPlayerVoteUpdateEvent that every peer applies.
        /// </summary>
        public void SetPlayerVote(IGameRoomPlayer player, int option)
        {
            RoomPlayerVoteEvent evnt = RoomPlayerVoteEvent.Create(GlobalTargets.OnlyServer);
            evnt.GroupId = player.GroupId;
            evnt.LocalId = player.Description.localId;
            evnt.Option = option;
            evnt.Send();
        }

        /// <summary>
        /// Emotes skip the server check and go straight to every peer, and each peer raises
        /// OnPlayerEmote for the matching player.
        /// </summary>
        public void TriggerPlayerEmote(IGameRoomPlayer player, int emote)
        {
            RoomPlayerEmoteEvent evnt = RoomPlayerEmoteEvent.Create(GlobalTargets.Everyone);
            evnt.GroupId = player.GroupId;
            evnt.LocalId = player.Description.localId;
            evnt.Emote = emote;
            evnt.Send();
        }

        public bool IsReady()
        {
            // Ready means this peer has been given a group and the connection manager reports the
            // network as ready.
            return _gameRoom.LocalGroupId() != -1 && PhotonConnectionManager.Instance.IsNetworkReady();
        }

        /// <summary>
        /// Late joiners are counted in a separate pass and subtracted only when excluded. Example:
        /// 5 players, 2 of them late joiners; with includeLateJoiners false the result is 5 - 2 =
        /// 3.
        /// </summary>
        public int GetPlayerCount(bool includeLateJoiners = true)
        {
            int count = 0;

            for (int i = _gameRoom.players.Count - 1; i >= 0; i--) if (_gameRoom.players[i].IsLateJoiner) count++;
            
            return _gameRoom.players.Count - (includeLateJoiners ? 0 : count);
        }

        public int GetBotPlayerCount()
        {
            return _gameRoom.botPlayerCount;
        }

        public IGameRoomPlayer GetPlayer(int index)
        {
            // The index must be within 0 to players.Count - 1, or the list indexer throws.
            return _gameRoom.players[index];
        }

        public bool IsLocal(IGameRoomPlayer player)
        {
            // Because && binds tighter than ||, this reads as "in the local group, or (host and
            // mimic)", so on the host every mimic counts as local whatever its group.
            return player.GroupId == _gameRoom.LocalGroupId() || StartedAsMaster && player.Description.isMimic;
        }

        public int GetGroupCount()
        {
            return _gameRoom.GetGroupCount();
        }

        /// <summary>
        /// Bots are counted here as well; AreHumanPlayersReady is the check that looks only at
        /// humans.
        /// </summary>
        public int GetReadyPlayersCount()
        {
            int readyCount = 0;

            for (int i = 0; i < _gameRoom.players.Count; i++)
                if (_gameRoom.players[i].IsReady)
                {
                    readyCount++;
                }

            return readyCount;
        }

        public bool AreHumanPlayersReady()
        {
            return _gameRoom.AreHumanPlayersReady();
        }

        public int GetSlotsCount(System.Predicate<GameRoom.PlayerSlot> predicate)
        {
            return _gameRoom.GetSlotsCount(predicate);
        }

        public bool AreGroupsPresent()
        {
            return _gameRoom.AreGroupsPresent();
        }

        public int GetUnassignedPlayersCount()
        {
            return _gameRoom.GetUnassignedPlayersCount();
        }

        public bool IsGroupReady(int groupId)
        {
            return _gameRoom.IsGroupReady(groupId);
        }
        
        public IGameRoomPlayer FindPlayer(System.Predicate<IGameRoomPlayer> predicate)
        {
            return _gameRoom.FindPlayer(predicate);
        }

        public List<IGameRoomPlayer> FindPlayers(System.Predicate<IGameRoomPlayer> predicate)
        {
            return _gameRoom.FindPlayers(predicate);
        }

        public IGameRoomPlayer FindLocalPlayer(System.Predicate<IGameRoomPlayer> predicate)
        {
            return _gameRoom.FindLocalPlayer(predicate);
        }

        public IGameRoomPlayer FindPlayer<T>(System.Predicate<T> predicate) where T : PlayerDescription
        {
            return _gameRoom.FindPlayer(predicate);
        }

        /// <summary>
        /// Returns the id of the group that was added; ConnectRequest treats -1 as "no room" and
        /// refuses the connection.
        /// </summary>
        public int AddGroup(int id, string moniker, int size)
        {
            return _gameRoom.AddGroup(id, moniker, size);
        }

        public void RemoveGroup(int id)
        {
            _gameRoom.RemoveGroup(id);
        }

        /// <summary>
        /// These public events are raised on every peer; the GameRoom-backed ones fire only after
        /// the server-side network messages in the private handlers have been sent.
        /// </summary>
        public event PlayerJoinHandler OnPlayerJoin;
        public event PlayerLeaveHandler OnPlayerLeave;
        public event PlayerReadyChangeHandler OnPlayerReadyChange;
        public event PlayerVoteChangeHandler OnPlayerVoteChange;
        public event GroupEventHandler OnGroupJoin;
        public event GroupEventHandler OnGroupLeave;
        public event PlayerEmoteHandler OnPlayerEmote;
        public event JoinGameFailedHandler OnJoinGameFailed;
        public event PlayerSlotSwapHandler OnSlotSwap;
        public event PlayerReplaceHandler OnPlayerReplace;
        public event JoinGameSuccessHandler OnJoinGameSuccess;
        
        /// <summary>
        /// Runs only on the server. A join is rejected when the match state is not joinable, or
        /// when it is a late join with faction NONE, since a late joiner needs a real faction.
        /// </summary>
        public override void OnEvent(RoomPlayerJoinEvent evnt)
        {
            base.OnEvent(evnt);
            
            if (BoltNetwork.IsServer)
            {
                bool lateJoin;
                // IsStateJoinable also reports through lateJoin whether a join now would be a late
                // join.
                bool isJoinable = GameManagers.Match.IsStateJoinable(GameManagers.Match.GetState(), out lateJoin);

                // Keeping the sender's connection in the description lets _OnPlayerJoin send a
                // rejection back to that connection if GameRoom turns the request down.
                PhotonPlayerDescription description = new PhotonPlayerDescription
                {
                    name = evnt.Name,
                    localId = evnt.LocalId,
                    connection = evnt.RaisedBy,
                    playFabId = evnt.PlayFabId
                };

                if (!isJoinable)
                {
                    RoomPlayerJoinRejectEvent reject = RoomPlayerJoinRejectEvent.Create(description.connection);
                    reject.LocalId = evnt.LocalId;
                    reject.Send();
                    return;
                }

                if (lateJoin && evnt.Faction == (int)PlayerFaction.NONE)
                {
                    RoomPlayerJoinRejectEvent reject = RoomPlayerJoinRejectEvent.Create(description.connection);
                    reject.LocalId = evnt.LocalId;
                    reject.Send();
                    return;
                }
                
                // The group comes from the sender connection's accept token, not from the event,
                // so a client can only add players to the group it was accepted with.
                int groupId = ((ServerAcceptToken) evnt.RaisedBy.AcceptToken).groupId;

                _gameRoom.JoinRequest(description, (PlayerFaction) evnt.Faction, groupId, evnt.Character as CharacterDescription, evnt.Customization as CustomizationConfig, lateJoin);
            }
        }
        
        public override void OnEvent(RoomPlayerJoinRejectEvent evnt)
        {
            base.OnEvent(evnt);
            
            // Clearing the pending entry lets PlayerJoin send a fresh request for the same local
            // id.
            if (BoltNetwork.IsClient && _clientJoinRequests.ContainsKey(evnt.LocalId))
            {
                _clientJoinRequests.Remove(evnt.LocalId);
            }
        }
        
        public override void OnEvent(RoomPlayerLeaveEvent evnt)
        {
            base.OnEvent(evnt);
            
            // Drops leave requests for players outside the sender's group; events raised locally
            // on the host have no sender and pass.
            if (!_IsRaisedByGroup(evnt.RaisedBy, evnt.GroupId))
            {
                return;
            }
            
            // GameManagers.Room is this instance, registered in Awake.
            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            if (player != null)
            {
                _gameRoom.Leave(player, false);
            }
        }

        public override void OnEvent(RoomPlayerReadyEvent evnt)
        {
            base.OnEvent(evnt);
            
            // The server only checks ownership and rebroadcasts; the ready state itself changes in
            // the RoomPlayerReadyUpdateEvent handler on each peer, including the server.
            if (!_IsRaisedByGroup(evnt.RaisedBy, evnt.GroupId))
            {
                return;
            }
            
            RoomPlayerReadyUpdateEvent update = RoomPlayerReadyUpdateEvent.Create(GlobalTargets.Everyone);
            update.GroupId = evnt.GroupId;
            update.LocalId = evnt.LocalId;
            update.Ready = evnt.Ready;
            update.Send();
        }

        public override void OnEvent(RoomPlayerVoteEvent evnt)
        {
            base.OnEvent(evnt);
            
            // Same ownership check and rebroadcast pattern as for readiness.
            if (!_IsRaisedByGroup(evnt.RaisedBy, evnt.GroupId))
            {
                return;
            }
            
            RoomPlayerVoteUpdateEvent update = RoomPlayerVoteUpdateEvent.Create(GlobalTargets.Everyone);
            update.GroupId = evnt.GroupId;
            update.LocalId = evnt.LocalId;
            update.Option = evnt.Option;
            update.Send();
        }

        public override void OnEvent(RoomPlayerEmoteEvent evnt)
        {
            base.OnEvent(evnt);
            
            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            // The emote is dropped when no matching player exists or when nothing is subscribed.
            if (player != null && OnPlayerEmote != null)
            {
                OnPlayerEmote(player, evnt.Emote);
            }
        }

        /// <summary>
        /// Server-side screening of a new connection, in order: the token must be present and a
        /// ServerConnectToken, the room must be open, the privacy key must match, and GameRoom must
        /// be able to allocate a group for the client's couch size. Failing any step refuses the
        /// endpoint.
        /// </summary>
        public override void ConnectRequest(UdpKit.UdpEndPoint endpoint, IProtocolToken token)
        {
            Debug.LogWarning("Server: connect request!");

            if (token == null)
            {
                Debug.LogWarning("Server: client connect token is null!");
                BoltNetwork.Refuse(endpoint);
                return;
            }

            ServerConnectToken ct = token as ServerConnectToken;
            if (ct == null)
            {
                Debug.LogWarning("Server: incorrect client connect token type!");
                BoltNetwork.Refuse(endpoint);
                return;
            }

            ServerAcceptToken acceptToken = null;
            
            bool lateJoin;
            bool isOpen = _IsRoomOpen(out lateJoin);

            if (isOpen)
            {
                // With privacy off the key is -1 and no check is made; with privacy on, a client
                // whose joinKey differs from hostPrivacyKey is refused.
                int hostKey = PlatformManager.Instance.GameSettings.usePrivacy.Value ? PlatformManager.Instance.GameSettings.hostPrivacyKey.Value : -1;
                if (hostKey != -1)
                {
                    if (ct.joinKey != hostKey)
                    {
                        Debug.LogWarning("Server: invalid key from client: !" + ct.moniker);
                        BoltNetwork.Refuse(endpoint);
                        return;
                    }
                }
                
                // Passing -1 lets GameRoom choose the id; a return of -1 leaves acceptToken null,
                // and the connection is refused below.
                int mainGroup = _gameRoom.AddGroup(-1, ct.moniker, ct.groupSize);

                if (mainGroup != -1)
                {
                    // The accept token carries a full snapshot of groups and players, so the
                    // client can build the room without waiting for further events.
                    acceptToken = _GetServerAcceptToken(lateJoin, mainGroup);

                    if (StartedAsMaster) RoomEventsPanel.AddEvent(joinLocalizedId, ct.moniker);
                }
            }

            if (acceptToken != null)
            {
                BoltNetwork.Accept(endpoint, acceptToken);
            }
            else
            {
                BoltNetwork.Refuse(endpoint);
            }
        }
        
        public override void OnEvent(RoomPlayerAddedEvent evnt)
        {
            base.OnEvent(evnt);

            // The server already holds the authoritative roster, so only clients rebuild from this
            // event.
            if (BoltNetwork.IsServer)
            {
                return;
            }

            // Each of the three tokens must be present and of the expected type; any failure logs
            // an error and drops the whole event without changing the room.
            if (evnt.Identity == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has no player identity token!");
                return;
            }

            RoomPlayerToken roomPlayerToken = evnt.Identity as RoomPlayerToken;
            if (roomPlayerToken == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has incorrect player identity token type!");
                return;
            }

            if (evnt.Character == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has no player character token!");
                return;
            }

            CharacterDescriptionToken characterDescriptionToken = evnt.Character as CharacterDescriptionToken;
            if (characterDescriptionToken == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has incorrect player character token type!");
                return;
            }

            if (evnt.Customization == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has no player customizaion token!");
                return;
            }

            CustomizationConfigToken customizationConfigToken = evnt.Customization as CustomizationConfigToken;
            if (customizationConfigToken == null)
            {
                Debug.LogError("Client: RoomPlayerAdded event has incorrect player customization token type!");
                return;
            }

             // A player for this peer's own group is accepted only if a matching pending request
             // exists, and that request is then cleared; a remote player is always applied.
             if (roomPlayerToken.groupId == _gameRoom.LocalGroupId())
            {
                Debug.LogWarning("Client: local room player received for id " + roomPlayerToken.localId);

                PlayerDescription desc;
                _clientJoinRequests.TryGetValue(roomPlayerToken.localId, out desc);
                if (desc == null)
                {
                    Debug.LogError("Client: Could not find the player join request for local id " + roomPlayerToken.localId);
                    return;
                }
                
                _clientJoinRequests.Remove(roomPlayerToken.localId);
            }
            else
            {
                Debug.LogWarning("Client: remote room player received!");
            }
            
             _RoomPlayerUpdate(roomPlayerToken, characterDescriptionToken, customizationConfigToken, evnt.LateJoiner);
        }

        /// <summary>
        /// Builds a fresh description from the token and hands GameRoom everything needed to place
        /// the player: ready flag, late-joiner flag, whether it has no slot, and team.
        /// </summary>
        private void _RoomPlayerUpdate(RoomPlayerToken playerToken, CharacterDescriptionToken characterToken, CustomizationConfigToken customizationToken,
            bool lateJoiner)
        {
            PlayerDescription desc = new PlayerDescription
            {
                localId = playerToken.localId,
                name = playerToken.name,
                aiLevel = playerToken.aiLevel
            };
            
            _gameRoom.Join(desc, (PlayerFaction)playerToken.faction, playerToken.groupId, playerToken.ready, characterToken, customizationToken, lateJoiner, playerToken.unSlotted, playerToken.teamId);
        }
        
        public override void OnEvent(GroupIntegrationEvent evnt)
        {
            base.OnEvent(evnt);

            // The server integrates groups itself in IntegrateGroup; this handler only mirrors
            // that on clients.
            if (!BoltNetwork.IsClient)
            {
                return;
            }

            // Characters for late joiners are spawned here unless the match is in DESYNC or
            // RESYNC_LOAD, in which case the spawn is skipped for this group.
            if (GameManagers.Match.GetState() != MatchManager.State.DESYNC && GameManagers.Match.GetState() != MatchManager.State.RESYNC_LOAD)
            {
                _SpawnLateCharacters(evnt.GroupId);
            }

            _gameRoom.IntegrateGroup(evnt.GroupId);

            // When the integrated group is this peer's own group, the match moves to its next
            // state.
            if (evnt.GroupId == _gameRoom.LocalGroupId())
            {
                GameManagers.Match.NextState();
            }
        }

        /// <summary>
        /// Spawns a character for every late joiner in the group. The callback registers each
        /// spawned entity with the Photon character manager and, on the host only, starts the
        /// late-spawn effect.
        /// </summary>
        private void _SpawnLateCharacters(int group)
        {
            void OnCharacterSpawned(PlayerEntity e)
            {
                ((PhotonCharacterManager)GameManagers.Characters).SpawnPlayerEntity(e);
               
                if (StartedAsMaster)
                {
                    StartCoroutine(_LateSpawnFx(e));
                }
            }

            foreach (IGameRoomPlayer player in GameManagers.Room.FindPlayers(p => p.GroupId == group && p.IsLateJoiner))
            {
                GameManagers.Characters.SpawnCharacter(player, null, OnCharacterSpawned);
            }
        }

        /// <summary>
        /// Applies the room snapshot first so the players exist before the match is switched to
        /// DESYNC and the server's map index is selected.
        /// </summary>
        private void _HandleLateJoinAccept(LateJoin_ServerAcceptToken acceptToken)
        {
            if (BoltNetwork.IsServer)
            {
                return;
            }

            if (acceptToken == null)
            {
                Debug.LogError("LateJoin_ServerAcceptToken is null");
                return;
            }

            _HandleAcceptToken(acceptToken);

            GameManagers.Match.SetState(MatchManager.State.DESYNC);
            GameManagers.Match.SelectMap(acceptToken.mapIndex);
        }
        
        /// <summary>
        /// Rebuilds the room on a client from the accept token. Custom parameters are overridden
        /// only when a custom mode is requested and the server sent data; groups are added with
        /// empty monikers; players are read from three arrays that _GetServerAcceptToken fills in
        /// lockstep, so index i describes the same player in each.
        /// </summary>
        private void _HandleAcceptToken(ServerAcceptToken acceptToken)
        {
            if (BoltNetwork.IsServer)
            {
                return;
            }
            
            if (acceptToken == null)
            {
                Debug.LogError("ServerAcceptToken is null");
                return;
            }

            if (GameManagers.ModeManager.RequestCustomMode && acceptToken.customDataLength > 0)
            {
                ((PhotonCustomParamsManager) GameManagers.CustomParams).ParamSyncOverride(acceptToken.customData);
            }
            
            for (int i = 0; i < acceptToken.groupsCount; i++)
            {
                _gameRoom.AddGroup(acceptToken.groupDatas[i].groupId, "", acceptToken.groupDatas[i].size);
            }

            for (int i = 0; i < acceptToken.playerCount; i++)
            {
                _RoomPlayerUpdate(acceptToken.roomPlayers[i], acceptToken.characterDescriptions[i], 
                    acceptToken.customizationConfigs[i], acceptToken.roomPlayers[i].lateJoiner);
            }
        }

        public override void OnEvent(RoomPlayerRemovedEvent evnt)
        {
            base.OnEvent(evnt);

            // On the server the player was already removed by GameRoom.Leave before this event was
            // sent to Everyone, so the server ignores its own copy.
            if (BoltNetwork.IsServer)
            {
                return;
            }
            
            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            if (player != null)
            {
                // KeepCharacter passes on the server's choice of whether the player's character
                // stays after leaving.
                _gameRoom.Leave(player, evnt.KeepCharacter);
            }
        }

        public override void OnEvent(RoomPlayerReadyUpdateEvent evnt)
        {
            base.OnEvent(evnt);
            
            // Ready updates are applied on every peer, the server included, for the player matched
            // by group and local id.
            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            if (player != null)
            {
                _gameRoom.SetPlayerReady(player, evnt.Ready);
            }
        }

        public override void OnEvent(RoomPlayerVoteUpdateEvent evnt)
        {
            base.OnEvent(evnt);
            
            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            if (player != null)
            {
                _gameRoom.SetPlayerVote(player, evnt.Option);
            }
        }

        public override void OnEvent(RoomGroupAddedEvent evnt)
        {
            base.OnEvent(evnt);
            
            // A client's own group was already added in OnConnected, so only other groups are
            // added, announced in the events panel and counted in lobby availability.
            if (BoltNetwork.IsClient && evnt.Id != _gameRoom.LocalGroupId())
            {
                _gameRoom.AddGroup(evnt.Id, evnt.Moniker, evnt.Size);
                RoomEventsPanel.AddEvent(joinLocalizedId, evnt.Moniker);

                PlatformManager.Instance.Network.SetLobbyAvailable(_gameRoom.AvailableSlots());
            }
        }
        
        public override void OnEvent(RoomGroupRemovedEvent evnt)
        {
            base.OnEvent(evnt);
            
            if (BoltNetwork.IsClient && evnt.Id != _gameRoom.LocalGroupId())
            {
                // A group this client does not know is ignored, so a repeated remove does nothing.
                GameRoom.Group group = _gameRoom.groups.Find(gp => gp.id == evnt.Id);
                if (group != null)
                {
                    if (!StartedAsMaster)
                    {
                        RoomEventsPanel.AddEvent(leaveLocalizedId, group.moniker);
                    }
                    
                    _gameRoom.RemoveGroup(group);
                    PlatformManager.Instance.Network.SetLobbyAvailable(_gameRoom.AvailableSlots());
                }
            }
        }

        /// <summary>
        /// Called by the connection manager after a successful connection. A client adds its own
        /// group using the id from the accept token and its couch size, joins the host's platform
        /// lobby, and applies the snapshot; the server announces the new group and marks session
        /// data for republishing. Both then update lobby availability.
        /// </summary>
        public void OnConnected(BoltConnection connection, UdpKit.Platform.Photon.PhotonSession photonSession)
        {
            bool lateJoin = false;

            if (BoltNetwork.IsClient)
            {
                ServerAcceptToken acceptToken = connection.AcceptToken as ServerAcceptToken;
                // IsLateJoin decides which path the token takes; the direct cast below relies on a
                // late-join token being the LateJoin_ServerAcceptToken subtype.
                lateJoin = acceptToken.IsLateJoin();
                Debug.Log("Client: connected to " + connection + " Late join is: " + lateJoin);
                
                _gameRoom.AddGroup(acceptToken.groupId, GameManagers.Platform.Users.Moniker(), InputManager.Instance.CouchSize);
                
                PlatformManager.Instance.Network.JoinLobby(PhotonConnectionManager.Instance.GetTokenManager().GetHostLobby(photonSession));

                if (lateJoin)
                {
                    _HandleLateJoinAccept((LateJoin_ServerAcceptToken) acceptToken);
                }
                else
                {
                    _HandleAcceptToken(acceptToken);
                }
            }
            else if (BoltNetwork.IsServer)
            {
                ServerAcceptToken acceptToken = connection.AcceptToken as ServerAcceptToken;
                Debug.Log("Server: connected from " + connection + " Late join is: " + acceptToken.IsLateJoin());

                // Tells the other peers about the group allocated to this connection in
                // ConnectRequest.
                _SendGroups(connection);
                _roomDataDirty = true;
            }
            
            PlatformManager.Instance.Network.SetLobbyAvailable(_gameRoom.AvailableSlots());
        }

        public void OnDisconnected(BoltConnection connection)
        {
            // On the server a disconnect means a client left: its group is removed locally, the
            // removal is sent to every other peer, and session data is republished.
            if (BoltNetwork.IsServer)
            {
                Debug.LogWarningFormat("Client disconnected {0} {1}", connection, connection.DisconnectReason);
                
                if (StartedAsMaster) RoomEventsPanel.AddEvent(leaveLocalizedId,
                    ((ServerConnectToken) connection.ConnectToken).moniker);

                _gameRoom.RemoveGroup(((ServerAcceptToken) connection.AcceptToken).groupId);

                RoomGroupRemovedEvent evnt = RoomGroupRemovedEvent.Create(GlobalTargets.Others);
                evnt.Id = ((ServerAcceptToken) connection.AcceptToken).groupId;
                evnt.Send();
                
                _roomDataDirty = true;
            }
            else
            {
                Debug.LogWarningFormat("Disconnected from server {0}", connection);

                // A client shows the disconnect menu with ServerShutdown when the connection
                // closed normally and carried a DisconnectToken, and with ConnectionLost in all
                // other cases; either way the menu leads back to the menu game state.
                NetworkDisconnectMenuParams p = null;
                if (connection.DisconnectReason == UdpConnectionDisconnectReason.Disconnected && connection.DisconnectToken != null)
                {
                    DisconnectToken token = connection.DisconnectToken as DisconnectToken;
                    if (token != null)
                    {
                        Debug.LogWarningFormat("Disconnect reason: {0}", token.reason);
                        p = NetworkDisconnectMenuParams.Create(NetworkDisconnectReason.ServerShutdown, 1.4f, GameState<GameStateMenu>.Activate);
                    }
                }
                
                if (p == null)
                {
                    p = NetworkDisconnectMenuParams.Create(NetworkDisconnectReason.ConnectionLost, 1.4f, GameState<GameStateMenu>.Activate);
                }

                SystemMenu<NetworkDisconnectMenu>.Show(p);
            }
        }

        private void _CouchJoinCallback(int joinedCount)
        {
        }
        
        /// <summary>
        /// Hides the play menu if it is open, stores the couch size, and creates the host's group
        /// with fixed id 0 and that many seats.
        /// </summary>
        private void _CouchHostCallback(int joinedCount)
        {
            if (Menu<PlayMenu>.Instance != null)
            {
                PlayMenu.Hide();
            }

            InputManager.Instance.CouchSize = joinedCount;
            
            _gameRoom.AddGroup(0, GameManagers.Platform.Users.Moniker(), InputManager.Instance.CouchSize);
        }
        
        /// <summary>
        /// Server-only loop, started in Start and stopped by StopAllCoroutines in Shutdown. It
        /// first waits for the platform lobby to exist, then each frame does nothing while the
        /// network is down, marks the data dirty when the match state changes, and republishes the
        /// Bolt session when dirty.
        /// </summary>
        private IEnumerator _UpdateRoomToken()
        {
            yield return new WaitWhile(() => PlatformManager.Instance.Network.GetActiveLobby() == null);
            PlatformManager.Instance.Network.SetLobbyAvailable(_gameRoom.AvailableSlots());

            MatchManager.State lastState = MatchManager.State.NONE;

            while (true)
            {
                if (!PhotonConnectionManager.Instance.IsNetworkReady())
                {
                    yield return null;
                    continue;
                }
                
                // lastState starts at NONE, so the first state seen while the network is ready
                // always forces one publish.
                if (GameManagers.Match != null && GameManagers.Match.GetState() != lastState)
                {
                    lastState = GameManagers.Match.GetState();
                    _roomDataDirty = true;
                }
                
                if (_roomDataDirty)
                {
                    // Waiting one frame before building the token lets every change made in the
                    // current frame land in a single publish; a join and a state change in the
                    // same frame cause only one CreateSession.
                    yield return null;
                    BSONProtocolToken token = _GetRoomToken();
                    BoltMatchmaking.CreateSession(PhotonConnectionManager.Instance.GetTokenManager().GetUniqueId(), token);
                    _roomDataDirty = false;
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// The host token carries whether the room is open, free and maximum slots, the custom-mode
        /// and privacy flags, and whether a join now would be a late join.
        /// </summary>
        private BSONProtocolToken _GetRoomToken()
        {
            bool lateJoin;
            return PhotonConnectionManager.Instance.GetTokenManager().CreateHostToken(_IsRoomOpen(out lateJoin), _gameRoom.AvailableSlots(), _gameRoom.MaximumSlots(),
                GameManagers.ModeManager.RequestCustomMode, PlatformManager.Instance.GameSettings.usePrivacy.Value, lateJoin);
        }

        /// <summary>
        /// Builds the snapshot sent to a newly accepted client. The two branches fill the same
        /// groups, players, characters and customizations; the late-join branch uses the subtype
        /// that also carries the server's match state and map selection index.
        /// </summary>
        private ServerAcceptToken _GetServerAcceptToken(bool lateJoin, int connectionGroupId)
        {
            if (!lateJoin)
            {
                ServerAcceptToken acceptToken = new ServerAcceptToken
                {
                    groupId = connectionGroupId,
                };

                // Without a custom mode the data stays empty, and _HandleAcceptToken skips the
                // override because the length is 0.
                byte[] syncData = new byte[0];
                if (GameManagers.ModeManager.RequestCustomMode)
                {
                    syncData = ((PhotonCustomParamsManager) GameManagers.CustomParams).GetClientSensitiveSyncData();
                }

                acceptToken.customData = syncData;
                // The length is stored as a ushort, so it can hold values up to 65535.
                acceptToken.customDataLength = (ushort) syncData.Length;

                acceptToken.groupDatas = new ServerAcceptToken.GroupData[_gameRoom.groups.Count];
                acceptToken.groupsCount = (ushort) _gameRoom.groups.Count;

                for (int i = 0; i < _gameRoom.groups.Count; i++)
                {
                    acceptToken.groupDatas[i] = new ServerAcceptToken.GroupData(_gameRoom.groups[i].id, _gameRoom.groups[i].size);
                }

                acceptToken.playerCount = 0;

                List<RoomPlayerToken> rpList = new List<RoomPlayerToken>();
                List<CharacterDescriptionToken> cptList = new List<CharacterDescriptionToken>();
                List<CustomizationConfigToken> cctList = new List<CustomizationConfigToken>();

                for (int i = 0; i < _gameRoom.players.Count; i++)
                {
                    IGameRoomPlayer player = _gameRoom.players[i];

                    acceptToken.playerCount++;

                    // Humans are sent with aiLevel 0; SlotId -1 is sent as the unSlotted flag so
                    // the client can place the player without a slot.
                    rpList.Add(new RoomPlayerToken
                    {
                        aiLevel = (short) (player.IsBot() ? player.Description.aiLevel : 0),
                        faction = (short) player.Faction,
                        groupId = (short) player.GroupId,
                        localId = (short) player.Description.localId,
                        name = player.Description.name,
                        ready = player.IsReady,
                        lateJoiner = player.IsLateJoiner,
                        unSlotted = player.SlotId == -1,
                        teamId = (short) player.TeamId
                    });

                    // Every player in the room must already have a character from
                    // GetPlayerCharacter, since its description and customization are read
                    // directly.
                    IPlayerCharacter entity = GameManagers.Characters.GetPlayerCharacter(player);

                    cptList.Add(new CharacterDescriptionToken
                    {
                        avatarId = entity.Description.avatarId,
                        gadgetId = entity.Description.gadgetId,
                        abilityFlags = entity.Description.abilityFlags
                    });

                    cctList.Add(new CustomizationConfigToken
                    {
                        elementIds = entity.Customization.elementIds
                    });
                }

                acceptToken.roomPlayers = rpList.ToArray();
                acceptToken.characterDescriptions = cptList.ToArray();
                acceptToken.customizationConfigs = cctList.ToArray();

                return acceptToken;
            }
            else
            {
                // Carries the current match state and map index so the client can enter DESYNC on
                // the right map (see _HandleLateJoinAccept).
                LateJoin_ServerAcceptToken acceptToken = new LateJoin_ServerAcceptToken
                {
                    groupId = connectionGroupId,
                    serverState = GameManagers.Match.GetState(),
                    mapIndex = (ushort) GameManagers.Match.GetMapSelectionIndex()
                };
                
                byte[] syncData = new byte[0];
                if (GameManagers.ModeManager.RequestCustomMode)
                {
                    syncData = ((PhotonCustomParamsManager) GameManagers.CustomParams).GetClientSensitiveSyncData();
                }

                acceptToken.customData = syncData;
                acceptToken.customDataLength = (ushort) syncData.Length;

                acceptToken.groupDatas = new ServerAcceptToken.GroupData[_gameRoom.groups.Count];
                acceptToken.groupsCount = (ushort) _gameRoom.groups.Count;

                for (int i = 0; i < _gameRoom.groups.Count; i++)
                {
                    acceptToken.groupDatas[i] = new ServerAcceptToken.GroupData(_gameRoom.groups[i].id, _gameRoom.groups[i].size);
                }

                acceptToken.playerCount = 0;

                List<RoomPlayerToken> rpList = new List<RoomPlayerToken>();
                List<CharacterDescriptionToken> cptList = new List<CharacterDescriptionToken>();
                List<CustomizationConfigToken> cctList = new List<CustomizationConfigToken>();

                for (int i = 0; i < _gameRoom.players.Count; i++)
                {
                    IGameRoomPlayer player = _gameRoom.players[i];

                    acceptToken.playerCount++;

                    rpList.Add(new RoomPlayerToken
                    {
                        aiLevel = (short) (player.IsBot() ? player.Description.aiLevel : 0),
                        faction = (short) player.Faction,
                        groupId = (short) player.GroupId,
                        localId = (short) player.Description.localId,
                        name = player.Description.name,
                        ready = player.IsReady,
                        lateJoiner = player.IsLateJoiner,
                        unSlotted = player.SlotId == -1,
                        teamId = (short) player.TeamId
                    });

                    IPlayerCharacter entity = GameManagers.Characters.GetPlayerCharacter(player);

                    cptList.Add(new CharacterDescriptionToken
                    {
                        avatarId = entity.Description.avatarId,
                        gadgetId = entity.Description.gadgetId,
                        abilityFlags = entity.Description.abilityFlags
                    });

                    cctList.Add(new CustomizationConfigToken
                    {
                        elementIds = entity.Customization.elementIds
                    });
                }

                acceptToken.roomPlayers = rpList.ToArray();
                acceptToken.characterDescriptions = cptList.ToArray();
                acceptToken.customizationConfigs = cctList.ToArray();

                return acceptToken;
            }
        }

        /// <summary>
        /// A null connection means the event was raised locally on the host and is always allowed.
        /// Otherwise the sender's accept token must name the same group; for example, a client
        /// accepted into group 2 cannot ready or remove players in group 3.
        /// </summary>
        private bool _IsRaisedByGroup(BoltConnection raisedBy, int groupId)
        {
            if (raisedBy == null)
            {
                return true;
            }

            ServerAcceptToken accept = raisedBy.AcceptToken as ServerAcceptToken;
            return accept != null && accept.groupId == groupId;
        }

        /// <summary>
        /// The room is open only while a match manager exists, its state is joinable, and at least
        /// one slot is free. Example: a joinable state with 0 free slots gives false, and lateJoin
        /// still reports what the state said.
        /// </summary>
        private bool _IsRoomOpen(out bool lateJoin)
        {
            lateJoin = false;
            
            if (GameManagers.Match != null)
            {
                MatchManager.State state = GameManagers.Match.GetState();
                return GameManagers.Match.IsStateJoinable(state, out lateJoin) && _gameRoom.AvailableSlots() > 0;
            }

            return false;
        }

        /// <summary>
        /// Of all groups, only the one allocated to this connection is announced, and it goes to
        /// the other peers; a newly connected client already has its own group and skips it by id
        /// in the RoomGroupAddedEvent handler.
        /// </summary>
        private void _SendGroups(BoltConnection connection)
        {
            Debug.LogWarningFormat("Sending room groups to {0}", connection);
            
            int connectionGroupId = ((ServerAcceptToken) connection.AcceptToken).groupId;
            for (int i = 0; i < _gameRoom.groups.Count; i++)
            {
                if (_gameRoom.groups[i].id != connectionGroupId) continue;

                RoomGroupAddedEvent evnt = RoomGroupAddedEvent.Create(GlobalTargets.Others);
                evnt.Moniker = _gameRoom.groups[i].moniker;
                evnt.Id = _gameRoom.groups[i].id;
                evnt.Size = _gameRoom.groups[i].size;
                evnt.Send();
            }
        }
        
        private void _SendPlayers(BoltConnection connection)
        {
            Debug.LogWarningFormat("Sending room players to {0}", connection);

            for (int i = 0; i < _gameRoom.players.Count; i++)
            {
                IGameRoomPlayer player = _gameRoom.players[i];
                if (player.SlotId == -1) continue; 

                RoomPlayerAddedEvent evnt = RoomPlayerAddedEvent.Create(connection);
                evnt.Identity = new RoomPlayerToken
                {
                    groupId = (short) player.GroupId,
                    localId = (short) player.Description.localId,
                    name = player.Description.name,
                    aiLevel = (short) (player.IsBot() ? player.Description.aiLevel : 0),
                    faction = (short) player.Faction,
                    ready = player.IsReady,
                    lateJoiner = player.IsLateJoiner,
                    unSlotted = player.SlotId == -1,
                    teamId = (short) player.TeamId
                };
                
                IPlayerCharacter entity = GameManagers.Characters.GetPlayerCharacter(player);

                evnt.Character = new CharacterDescriptionToken
                {
                    avatarId = entity.Description.avatarId,
                    gadgetId = entity.Description.gadgetId,
                    abilityFlags = entity.Description.abilityFlags,
                };
                
                evnt.Customization = new CustomizationConfigToken
                {
                    elementIds = BoltUtils.CloneArray(entity.Customization.elementIds)
                };

                evnt.LateJoiner = player.IsLateJoiner;
                
                evnt.Send();
            }
        }

        private void _OnPlayerJoin(PlayerDescription description, IGameRoomPlayer player)
        {
            // Server notifies clients of new player members so they can recreate local structures
            if (BoltNetwork.IsServer)
            {
                // A null player means GameRoom turned the request down; for a remote request the
                // description still holds the sender's connection, so the rejection goes back to
                // that client.
                if (player != null)
                {
                    RoomPlayerAddedEvent evnt = RoomPlayerAddedEvent.Create(GlobalTargets.AllClients);
                    evnt.Identity = new RoomPlayerToken
                    {
                        groupId = (short) player.GroupId,
                        localId = (short) player.Description.localId,
                        name = player.Description.name,
                        aiLevel = (short) (player.IsBot() ? player.Description.aiLevel : 0),
                        faction = (short) player.Faction,
                        lateJoiner = player.IsLateJoiner,
                        unSlotted = player.SlotId == -1,
                        teamId = (short) player.TeamId
                    };
                    
                    IPlayerCharacter entity = GameManagers.Characters.GetPlayerCharacter(player);
                    
                    evnt.Character = new CharacterDescriptionToken
                    {
                        avatarId = entity.Description.avatarId,
                        gadgetId = entity.Description.gadgetId,
                        abilityFlags = entity.Description.abilityFlags,
                    };

                    evnt.Customization = new CustomizationConfigToken
                    {
                        elementIds = BoltUtils.CloneArray(entity.Customization.elementIds)
                    };

                    evnt.LateJoiner = player.IsLateJoiner;
                    
                    evnt.Send();
                    
                    // Bot joins do not mark session data as dirty; only human joins do.
                    if (!player.IsBot())
                    {
                        _roomDataDirty = true;
                    }
                }
                else
                {
                    PhotonPlayerDescription pd = description as PhotonPlayerDescription;
                    if (pd != null)
                    {
                        RoomPlayerJoinRejectEvent reject = RoomPlayerJoinRejectEvent.Create(pd.connection);
                        reject.LocalId = pd.localId;
                        reject.Send();
                    }
                }
            }
            
            // Raised on every peer after the server's broadcast, so listeners see the player once
            // the network message has gone out.
            if (OnPlayerJoin != null)
            {
                OnPlayerJoin(description, player);
            }
        }
        
        private void _OnPlayerLeave(IGameRoomPlayer player, bool keepCharacter)
        {
            // Server notifies clients of player left the room so they can recreate local structures
            if (BoltNetwork.IsServer)
            {
                // Sent to Everyone, but the server's own handler returns early, so the player is
                // removed only once there.
                RoomPlayerRemovedEvent evnt = RoomPlayerRemovedEvent.Create(GlobalTargets.Everyone);
                evnt.GroupId = player.GroupId;
                evnt.LocalId = player.Description.localId;
                evnt.KeepCharacter = keepCharacter;
                evnt.Send();
                
                if (!player.IsBot())
                {
                    _roomDataDirty = true;
                }
            }
            
            if (OnPlayerLeave != null)
            {
                OnPlayerLeave(player);
            }
        }

        private void _OnPlayerReadyChange(IGameRoomPlayer player)
        {
            if (OnPlayerReadyChange != null)
            {
                OnPlayerReadyChange(player);
            }
        }

        private void _OnPlayerVoteChange(IGameRoomPlayer player)
        {
            if (OnPlayerVoteChange != null)
            {
                OnPlayerVoteChange(player);
            }
        }
        
        private void _OnGroupJoin(string moniker, int size, int groupId)
        {
            if (OnGroupJoin != null)
            {
                OnGroupJoin(moniker, size, groupId);
            }
        }
        
        private void _OnGroupLeave(string moniker, int size, int groupId)
        {
            if (OnGroupLeave != null)
            {
                OnGroupLeave(moniker, size, groupId);
            }
        }

        private void _OnSlotSwap(GameRoom.PlayerSlot slot1, GameRoom.PlayerSlot slot2)
        {
            if (OnSlotSwap != null)
            {
                OnSlotSwap(slot1, slot2);
            }
        }

        /// <summary>
        /// Lets other systems force a session republish on the next ready frame of
        /// _UpdateRoomToken.
        /// </summary>
        public void SetRoomDataDirty()
        {
            _roomDataDirty = true;
        }

        /// <summary>
        /// Server-only. A group id of -1 stands for the host's own group; the host spawns that
        /// group's late characters here because clients spawn them only from the
        /// GroupIntegrationEvent, which the host does not handle.
        /// </summary>
        public void IntegrateGroup(int groupId)
        {
            if (!BoltNetwork.IsServer)
            {
                return;
            }

            if (groupId == -1)
            {
                groupId = _gameRoom.LocalGroupId();
                _SpawnLateCharacters(_gameRoom.LocalGroupId());
            }

            _gameRoom.IntegrateGroup(groupId);
            
            // Sent to all clients, which spawn late characters, integrate the group, and advance
            // their match state if it is their own group.
            GroupIntegrationEvent evnt = GroupIntegrationEvent.Create(GlobalTargets.AllClients);
            evnt.GroupId = groupId;
            evnt.Send();
        }

        /// <summary>
        /// Waits until the spawned entity has an avatar state, grants 7 seconds of invulnerability,
        /// then after 4 seconds plays the late-join effect at the avatar's position for everyone.
        /// </summary>
        private IEnumerator _LateSpawnFx(PlayerEntity e)
        {
            yield return new WaitUntil(() => e.AvatarState != null);
            
            e.AvatarState.SetInvulnerabilityForTime(7f);
            yield return new WaitForSeconds(4f);
            
            GameFxManager.PlayFxData data = new GameFxManager.PlayFxData(e.AvatarState.Id, new[] { e.AvatarState.transform.position });
            GameManagers.Fx.Play(FxTarget.Everyone, (int) GameManagers.Fx.lateJoin, data, out int _);
        }

        public void SetPlayerTeam(IGameRoomPlayer player, int teamId)
        {
        }
    }
}
