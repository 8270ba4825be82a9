/*
 * Runs a team-versus-team match on top of the MatchManager state machine: lobby (SETUP), map vote,
 * load, init, countdown, play, end, with RESET as the way back and a DESYNC/RESYNC path for peers
 * catching up. Start registers the allowed transitions and the room, timer and event callbacks,
 * and _OnMatchStateChange sends each state to its handler. The master counts kills from
 * "PlayerDeath" events and broadcasts team and player scores, the result and the map options over
 * the mode event channel. _OnModeEvent copies those scores into each client's tables and raises
 * the score events. A match ends when a team reaches _winningScore or the round timer runs out;
 * END then updates stats, plays the cinematic and the loot cutscene, and goes back through RESET
 * to the lobby.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.UI;
using TalviNix.Progression;
using TalviNix.Assets;
using TalviNix.DevCon;
using TalviNix.Inventory;
using TalviNix.Utils;

namespace TalviNix
{
    /// <summary>
    /// Serves the team and player score interfaces through GetTeamScore, GetPlayerScore and the two
    /// score events, map voting through MapOptions and MapModifiers, and the third-person interface
    /// through IsUsingThirdPersonView.
    /// </summary>
    public class VikingsVsVikingsMode : MatchMode, IMatchWithMapVoting, IMatchWithTeamScore, IMatchWithPlayerScore, IThirdPersonViewMode
    {
        /// <summary>
        /// One inspector entry in the table that _GetRandomMapModifiers rolls once per offered map;
        /// each entry is rolled on its own, so several entries can apply to the same map.
        /// </summary>
        [System.Serializable]
        public struct MapModifierOption
        {
            /// <summary>
            /// OR-ed into the rolled result, so it is treated as a bit flag; two entries with the
            /// same flag simply give that flag two chances.
            /// </summary>
            public MapModifiers mapModifier;
            /// <summary>
            /// Compared as chance &gt; Random.value, so 0.25 selects the flag roughly one roll in
            /// four and values near 1 almost always; the range keeps inspector values from reaching
            /// zero.
            /// </summary>
            [Range(0.01f, 1)]
            public float        chance;
        }

        [Header("Map Modifiers")]
        public MapModifierOption[]   mapModifiers;
        [Header("Endgame")]
        public float            endGameDelay = 3;
        /// <summary>
        /// Seconds of the PLAY countdown that the master starts in _OnMatchPlay; when it reaches
        /// zero, _OnTimerTick either ends the match or starts sudden death.
        /// </summary>
        public int              maxRoundLength = 300;
        /// <summary>
        /// Copied into _winningScore at every INIT; sudden death raises _winningScore for the
        /// current match without changing this field.
        /// </summary>
        public int              scoreToWin = 10;

        [Header("Extras")]
        public float            mapHazardCooldown = 20;
        /// <summary>
        /// Looked up by name in the map's TransformsCollection, both to place the team banners at
        /// INIT and to hide them before the victory cinematic.
        /// </summary>
        public string           team1FlagTag = "Team1_Flag";
        public string           team2FlagTag = "Team2_Flag";

        [Header("Online Force Vote")]
        public float            readyTime = 30;
        /// <summary>
        /// Cap put on the remaining lobby countdown once all humans are ready but some players are
        /// still unassigned: with 25 s left and a cap of 10 the timer is set to 10, while 6 s left
        /// stays 6.
        /// </summary>
        public float            readyTimeAfterReady = 10;

        /// <summary>
        /// Map indices offered in the current vote, filled on every peer from the e_mapOptions
        /// event and set back to null on RESET; _CheckSelectMap maps a vote slot to a map index
        /// through it.
        /// </summary>
        public int[]    MapOptions { get; private set; }
        /// <summary>
        /// Runs parallel to MapOptions: entry i holds the modifier flags rolled for MapOptions[i].
        /// Awake gives it four zeros so reads before the first vote find no modifiers.
        /// </summary>
        public int[]    MapModifiers { get; private set; }

        /// <summary>
        /// Raised from _OnModeEvent on every peer with (team id, score) after each e_teamScore
        /// event.
        /// </summary>
        public event System.Action<int, int>    OnTeamScoreUpdated;
        /// <summary>
        /// Raised from _OnModeEvent with the room player and their new score, after the local table
        /// and the highest score are updated.
        /// </summary>
        public event System.Action<IGameRoomPlayer, int>    OnPlayerScoreUpdated;

        /// <summary>
        /// Set to 0 at INIT, then set by _StopMatch on the master and by the e_matchResult event on
        /// every peer; 0 stays when no team finished with a positive score.
        /// </summary>
        public int  WinningTeam                     { get; protected set; }
        /// <summary>
        /// True only when the room slots hold exactly two team ids; the banners then get colours 1
        /// and 2, otherwise both get colour 3.
        /// </summary>
        public bool ShowTeamBanners { get { return GetTeamsCount() == 2; } }

        /// <summary>
        /// Team id to kill balance. The master adds one per kill and takes one away per death with
        /// no killer, so values can go negative; clients overwrite entries from events. Cleared at
        /// INIT.
        /// </summary>
        private Dictionary<int, int>        _scoreTableTeams = new Dictionary<int, int>();
        /// <summary>
        /// Same balance per room player, kept in the same way as the team table; _OnModeEvent scans
        /// it to find the highest player score.
        /// </summary>
        private Dictionary<IGameRoomPlayer, int>    _scoreTablePlayers = new Dictionary<IGameRoomPlayer, int>();

        /// <summary>
        /// Found on the same GameObject; at END it is run against _itemDispatcher unless a custom
        /// mode was requested.
        /// </summary>
        private LootPolicy      _lootPolicy;
        /// <summary>
        /// Added in Awake; the listener below is attached to it and gathers the dispatched items
        /// for the loot cutscene.
        /// </summary>
        private ItemDispatcher  _itemDispatcher;
        private ItemDispatchListener    _itemDispatchListener;

        /// <summary>
        /// Players whose crown effect has already played this match, so each player gets it only on
        /// their first score update; cleared at INIT.
        /// </summary>
        private HashSet<IGameRoomPlayer> _crownedPlayers = new HashSet<IGameRoomPlayer>();

        /// <summary>
        /// Keeps StartForceVoteTimer from restarting a running lobby countdown when several joins
        /// arrive; StopForceVoteTimer and RESET clear it.
        /// </summary>
        private bool        _forceReadyTimerRunning;

        /// <summary>
        /// Set when loading starts and cleared at END, so a RESET that aborts a loading or running
        /// match also activates the lobby state, while the normal end sequence activates it itself.
        /// </summary>
        private bool        _loadLobbyOnReset;
        /// <summary>
        /// Set in _OnPlayerLeave when fewer than two teams remain mid-match; VOTE, INIT and
        /// COUNTDOWN check it on the master and send the match to RESET, which clears it.
        /// </summary>
        private bool        _invalidMatchState;

        /// <summary>
        /// -1 means not yet computed; once GetTeamsCount computes it the value is kept, as nothing
        /// in this class sets it back.
        /// </summary>
        private int         _teamsCount     = -1;

        /// <summary>
        /// Largest player score seen this match, 0 from INIT; it is raised by player score events
        /// and set by the result event on clients.
        /// </summary>
        private int         _highestPlayerScore;

        private TransformsCollection _mapTransformsCollection;

        /// <summary>
        /// Time.time at which the arena controller last reported becoming usable; _OnPlayerDeath
        /// measures mapHazardCooldown from it.
        /// </summary>
        private float           _lastTrapReadyTime;

        /// <summary>
        /// Score a team must reach to end the match: scoreToWin from INIT, or the tied top score
        /// plus one after sudden death.
        /// </summary>
        private int             _winningScore;
        /// <summary>
        /// Modifier flags for the selected map. Only the master sets it (in map voting and
        /// selection), and at INIT it decides which versus actors the master spawns.
        /// </summary>
        private MapModifiers    _mapModifiers;

        /// <summary>
        /// Decided at every INIT by _DecideThirdPersonCompatibility and read through
        /// IsUsingThirdPersonView when the camera rig is chosen.
        /// </summary>
        private bool            _thirdPersonCompatible;

        /// <summary>
        /// Ids on the mode event channel. Team score carries Vector2(team, score), the result
        /// Vector3(team, score, entity id or -1), map options an int array of indices then flags,
        /// and player score Vector2(entity id, score).
        /// </summary>
        public const int e_teamScore            = 1;
        public const int e_matchResult          = 2;
        public const int e_mapOptions           = 3;
        public const int e_playerScore          = 4;

        /// <summary>
        /// The listener is attached before any item can be dispatched, so every drop during the
        /// match reaches the loot cutscene.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _lootPolicy = GetComponent<LootPolicy>(); 
            _itemDispatcher = gameObject.AddComponent<ItemDispatcher>();
            _itemDispatchListener = gameObject.AddComponent<ItemDispatchListener>();

            _itemDispatchListener.Attach(_itemDispatcher);

            // Four zero entries so that MapModifiers can be read before the first map options
            // event arrives.
            MapModifiers = new int[4];
        }

        /// <summary>
        /// Transitions and joinable states are registered before the first SetState, and the
        /// callbacks are hooked up afterwards; peers that are not the master skip the timer, resync
        /// and death callbacks, so all score and timeout decisions come from the master.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Each state change reaches _OnMatchStateChange, which runs the handler for that state
            // on this peer.
            _manager.OnStateChanged += _OnMatchStateChange;

            // Called when the manager selects a map; the master then waits for the results screen
            // and moves to LOAD.
            _manager.AddMapSelectCallback(_OnMapSelect);

            // Lists the states each state may move to. Every regular state can fall back to RESET,
            // and END and DESYNC can only go there. SETUP and DESYNC get a second registration
            // below that adds DESYNC and RESYNC_LOAD as targets.
            _manager.AddValidTransitions(MatchManager.State.RESET, new MatchManager.State[] { MatchManager.State.SETUP });
            _manager.AddValidTransitions(MatchManager.State.SETUP, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                             MatchManager.State.VOTE });
            _manager.AddValidTransitions(MatchManager.State.VOTE, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                             MatchManager.State.LOAD });
            _manager.AddValidTransitions(MatchManager.State.LOAD, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                             MatchManager.State.INIT });
            _manager.AddValidTransitions(MatchManager.State.INIT, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                             MatchManager.State.COUNTDOWN });
            _manager.AddValidTransitions(MatchManager.State.COUNTDOWN, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                                  MatchManager.State.PLAY });
            _manager.AddValidTransitions(MatchManager.State.PLAY, new MatchManager.State[] { MatchManager.State.RESET,
                                                                                             MatchManager.State.END }); 
            _manager.AddValidTransitions(MatchManager.State.END, new MatchManager.State[] { MatchManager.State.RESET });
            _manager.AddValidTransitions(MatchManager.State.DESYNC, new MatchManager.State[] { MatchManager.State.RESET });

            // A peer that resynced may join straight into COUNTDOWN or PLAY, depending on the
            // state the match is in on the server.
            _manager.AddValidTransitions(MatchManager.State.RESYNC_INIT, new MatchManager.State[] { MatchManager.State.COUNTDOWN,
                                                                                                    MatchManager.State.PLAY,
                                                                                                    MatchManager.State.RESET });
            _manager.AddValidTransitions(MatchManager.State.RESYNC_LOAD, new MatchManager.State[] { MatchManager.State.RESYNC_INIT,
                                                                                                    MatchManager.State.RESET });

            _manager.AddValidTransitions(MatchManager.State.SETUP, new MatchManager.State[] { MatchManager.State.DESYNC,
                                                                                             MatchManager.State.RESET });

            _manager.AddValidTransitions(MatchManager.State.DESYNC, new MatchManager.State[] { MatchManager.State.RESYNC_LOAD,
                                                                                              MatchManager.State.RESET });


            // Single successors for the stretches this class moves through with NextState rather
            // than SetState: the loading chain from LOAD to COUNTDOWN, and the resync chain from
            // DESYNC through RESYNC_LOAD.
            _manager.AddTransition(MatchManager.State.LOAD, MatchManager.State.INIT);
            _manager.AddTransition(MatchManager.State.INIT, MatchManager.State.COUNTDOWN);

            _manager.AddTransition(MatchManager.State.DESYNC, MatchManager.State.RESYNC_LOAD);
            _manager.AddTransition(MatchManager.State.RESYNC_LOAD, MatchManager.State.RESYNC_INIT);

            // Peers may join from LOAD onwards but not during the lobby, reset or vote.
            _manager.AddValidJoinableState(MatchManager.State.SETUP, false);
            _manager.AddValidJoinableState(MatchManager.State.RESET, false);
            _manager.AddValidJoinableState(MatchManager.State.VOTE, false);
            _manager.AddValidJoinableState(MatchManager.State.LOAD, true);
            _manager.AddValidJoinableState(MatchManager.State.INIT, true);
            _manager.AddValidJoinableState(MatchManager.State.COUNTDOWN, true);
            _manager.AddValidJoinableState(MatchManager.State.PLAY, true);
            _manager.AddValidJoinableState(MatchManager.State.END, true);

            // Only the master reacts when the countdown ticks, so lobby, vote, countdown and round
            // timeouts are all decided there.
            if(_manager.IsMaster())
            {
                _manager.Timer.OnSecondsTickCountdown   += _OnTimerTick;
            }

            // Clients always enter SETUP here; the master skips it only when a custom mode was
            // requested.
            if(!GameManagers.ModeManager.RequestCustomMode || !_manager.IsMaster())
            {
                _manager.SetState(MatchManager.State.SETUP);
            }

            // Fires once the characters are spawned, which is what moves VOTE, LOAD, INIT and
            // COUNTDOWN on to the next state.
            GameManagers.Characters.RegisterPlayerCharactersSpawnedCallback(_CharactersSpawnedCallback);

            // Room events are hooked up on every peer; each handler checks for the master itself
            // where it has to.
            GameManagers.Room.OnPlayerLeave     += _OnPlayerLeave;
            GameManagers.Room.OnPlayerJoin      += _OnPlayerJoin;
            GameManagers.Room.OnGroupJoin       += _OnGroupJoin;
            GameManagers.Room.OnGroupLeave      += _OnGroupLeave;

            if(_manager.IsMaster())
            {
                // Resync requests make the master rebroadcast the full score tables to catch up a
                // peer.
                GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);

                // Kills are scored only on the master; the other peers learn the results through
                // the mode events.
                GameManagers.Events.RegisterCallback("PlayerDeath", _OnPlayerDeath);
            }

            // Registering as a provider makes the ConsoleCmd methods below available; OnDestroy
            // undoes this and the progression registration.
            DevConsole.Instance.RegisterProvider(this);
            GameManagers.Progression.Multiplayer.SetActiveMode(this);
        }

        /// <summary>
        /// Scores one death. When there is a killer, their team and their own balance each gain a
        /// point; when there is only a victim, the victim's team and the victim each lose one. Each
        /// change is broadcast, and a kill that brings a team to _winningScore ends the match.
        /// Example: team 2 at 9 with a target of 10; a kill by a team 2 player makes it 10 and
        /// calls _StopMatch with the killer.
        /// </summary>
        private void    _OnPlayerDeath(IEventData eventData)
        {
            Events.DeathEventData eventDataObj = eventData as Events.DeathEventData;

            if(eventDataObj.killer != null)
            {
                if(_scoreTableTeams.ContainsKey(eventDataObj.killer.TeamId))
                {
                    _scoreTableTeams[eventDataObj.killer.TeamId]++;
                }
                else
                {
                    _scoreTableTeams.Add(eventDataObj.killer.TeamId, 1);
                }

                // Vector2 carries floats; _OnModeEvent casts team and score back to int.
                _modeEventsChannel.TriggerEvent(e_teamScore, new Vector2EventData(new Vector2(eventDataObj.killer.TeamId, _scoreTableTeams[eventDataObj.killer.TeamId])));

                if(_scoreTablePlayers.ContainsKey(eventDataObj.killer))
                {
                    _scoreTablePlayers[eventDataObj.killer]++;
                }
                else
                {
                    _scoreTablePlayers.Add(eventDataObj.killer, 1);
                }

                // The broadcast identifies the player by hero entity id, so a scorer without a
                // hero entity is updated locally but not broadcast.
                PlayerEntity player = PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer == eventDataObj.killer);

                if(player != null)
                { 
                    _modeEventsChannel.TriggerEvent(e_playerScore, new Vector2EventData(new Vector2(player.Id.Value, _scoreTablePlayers[eventDataObj.killer])));
                }

                // Uses _winningScore rather than scoreToWin, so in sudden death the raised target
                // applies; returning here skips the hazard check for the kill that ended the
                // match.
                if (_scoreTableTeams[eventDataObj.killer.TeamId] >= _winningScore)
                {
                    _StopMatch(eventDataObj.killer);
                    return;
                }

                // enough time has passed and we can re-activate the killing floor
                if (BossArenaActorController.Instance != null && 
                    Time.time - _lastTrapReadyTime > mapHazardCooldown && 
                    BossArenaActorController.Instance.IsUsable)
                {
                    // Example: the controller became usable at t=100 with a cooldown of 20; a kill
                    // at t=115 leaves the hazards off, while a kill at t=121 activates them if the
                    // controller is still usable.
                    BossArenaActorController.Instance.ActivateHazards();
                }              
            }
            else if(eventDataObj.player != null)
            {
                if(_scoreTableTeams.ContainsKey(eventDataObj.player.TeamId))
                {
                    _scoreTableTeams[eventDataObj.player.TeamId]--;
                }
                else
                {
                    _scoreTableTeams.Add(eventDataObj.player.TeamId, -1);
                }

                _modeEventsChannel.TriggerEvent(e_teamScore, new Vector2EventData(new Vector2(eventDataObj.player.TeamId, _scoreTableTeams[eventDataObj.player.TeamId])));

                if(_scoreTablePlayers.ContainsKey(eventDataObj.player))
                {
                    _scoreTablePlayers[eventDataObj.player]--;
                }
                else
                {
                    _scoreTablePlayers.Add(eventDataObj.player, -1);
                }

                PlayerEntity player = PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer == eventDataObj.player);

                if(player != null)
                {
                    _modeEventsChannel.TriggerEvent(e_playerScore, new Vector2EventData(new Vector2(player.Id.Value, _scoreTablePlayers[eventDataObj.player])));
                }
            }
        }

        /// <summary>
        /// Returns the id that _StopMatch or the result event stored; 0 when no team won.
        /// </summary>
        public override int GetWinningTeam()
        {
            return WinningTeam;
        }

        /// <summary>
        /// Also takes off the ready and vote handlers that SETUP adds, so that none stays hooked to
        /// the room after this component is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            GameManagers.Progression.Multiplayer.SetActiveMode(null);
            DevConsole.Instance.UnregisterProvider(this);


            GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);

            GameManagers.Events.UnregisterCallback("PlayerDeath", _OnPlayerDeath);

            GameManagers.Room.OnPlayerLeave     -= _OnPlayerLeave;
            GameManagers.Room.OnPlayerJoin      -= _OnPlayerJoin;
            GameManagers.Room.OnGroupJoin       -= _OnGroupJoin;
            GameManagers.Room.OnGroupLeave      -= _OnGroupLeave;
            GameManagers.Room.OnPlayerReadyChange   -= _OnPlayerReadyChange;
            GameManagers.Room.OnPlayerVoteChange    -= _OnPlayerVoteChange;
        }

        public int GetHighestPlayerScore()
        {
            return _highestPlayerScore;
        }

        /// <summary>
        /// Counts the distinct team ids across the room slots, whether or not a player is in them,
        /// and caches the result in _teamsCount. Example: slots with teams 1, 1, 2, 2 give 2, and
        /// later calls return 2 without visiting the slots again.
        /// </summary>
        public int GetTeamsCount()
        {
            if(_teamsCount != -1)
            {
                return _teamsCount;
            }

            HashSet<int>    teamIds = new HashSet<int>();

            // The predicate only visits each slot to collect its team id; it returns false and the
            // call's own result is discarded.
            GameManagers.Room.GetSlotsCount(s => 
            {
                if(!teamIds.Contains(s.teamId))
                {
                    teamIds.Add(s.teamId);
                }

                return false;
            });

            _teamsCount = teamIds.Count;
            return teamIds.Count;
        }

        /// <summary>
        /// A.k.a the number of teams with players in the room.
        /// </summary>
        public int GetPresentTeamsCount(IGameRoomPlayer excepThisPlayer = null)
        {
            HashSet<int>    teamIds = new HashSet<int>();
            
            GameManagers.Room.FindPlayer(s => 
            {
                if(s == excepThisPlayer)
                {
                    return false;
                }

                if(!teamIds.Contains(s.TeamId))
                {
                    teamIds.Add(s.TeamId);
                }

                return false;
            });

            return teamIds.Count;
        }

        /// <summary>
        /// Teams with no entry read as 0.
        /// </summary>
        public int GetTeamScore(int team)
        {
            int teamScore = 0;
            _scoreTableTeams.TryGetValue(team, out teamScore);

            return teamScore;
        }

        public int GetPlayerScore(IGameRoomPlayer player)
        {
            int playerScore = 0;
            _scoreTablePlayers.TryGetValue(player, out playerScore);

            return playerScore;
        }

        /// <summary>
        /// In a two-team match, heroes take the first free point on their team's side, with odd
        /// team ids and even team ids sorted in opposite x directions, and fall back to a random
        /// hero point when all are busy. The chosen point is marked busy, so the next player at
        /// start gets a different one.
        /// </summary>
        public override SpawnPoint GetStartSpawnPoint(PlayerEntity player)
        {
            if(player == null)
            {
                return null;
            }

            SpawnPoint  spawnPoint = null;
            PlayerFaction faction = player.character.RoomPlayer.Faction;

            if(faction == PlayerFaction.HERO)
            {
                if(GetTeamsCount() == 2)
                {
                    int playerCount = GameManagers.Room.GetPlayerCount();
                    int playerId = player.character.RoomPlayer.SlotId;

                    // Team 1 (odd) passes 1 and team 2 (even) passes -1; GetSpawnPointsTeam turns
                    // that sign into the sort direction.
                    List<SpawnPoint>    spawns = GetSpawnPointsTeam(PlayerFaction.HERO, player.character.RoomPlayer.TeamId % 2 == 1 ? 1 : -1);

                    spawnPoint = spawns.Find(s => !s.Busy);

                    if(spawnPoint == null)
                    {
                        spawnPoint = GetRandomSpawnPoint(PlayerFaction.HERO, true);
                    }
                }
                else
                {
                    spawnPoint = GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
                }
            }
            else
            {
                spawnPoint = GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
            }

            if(spawnPoint)
            {
                spawnPoint.MarkBusy();
            }

            return spawnPoint;
        }

        /// <summary>
        /// Used for respawns. It searches like the start spawn but marks nothing busy, uses
        /// GetRandomSpawnPoint with false outside two-team matches, and returns null for players
        /// who are not heroes.
        /// </summary>
        public override SpawnPoint  GetSpawnPoint(PlayerEntity player)
        {
            SpawnPoint  spawnPoint = null;
            PlayerFaction faction = player.character.RoomPlayer.Faction;

            if(faction == PlayerFaction.HERO)
            {
                if(GetTeamsCount() == 2)
                {
                    int playerCount = GameManagers.Room.GetPlayerCount();
                    int playerId = player.character.RoomPlayer.SlotId;

                    List<SpawnPoint>    spawns = GetSpawnPointsTeam(PlayerFaction.HERO, player.character.RoomPlayer.TeamId % 2 == 1 ? 1 : -1);

                    spawnPoint = spawns.Find(s => !s.Busy);

                    if(spawnPoint == null)
                    {
                        spawnPoint = GetRandomSpawnPoint(PlayerFaction.HERO, true);
                    }
                }
                else
                {
                    spawnPoint = GetRandomSpawnPoint(PlayerFaction.HERO, false);
                }
            }

            return spawnPoint;
        }

        /// <summary>
        /// Sorts the stored list for the faction in place and returns that same list. The
        /// comparator negates CompareTo and multiplies by xDirection: with positions x = -5, 0, 5,
        /// a direction of 1 orders them 5, 0, -5 (largest x first), and -1 orders them -5, 0, 5.
        /// </summary>
        public virtual List<SpawnPoint> GetSpawnPointsTeam(PlayerFaction faction, int xDirection)
        {
            List<SpawnPoint> spawns = null;

            if(_spawnPoints.TryGetValue(faction, out spawns) && spawns.Count > 0)
            {
                // sort these guys by x position
                spawns.Sort(delegate (SpawnPoint x, SpawnPoint y) {

                    Vector3     leftPos = x.transform.position;
                    Vector3     rightPos = y.transform.position;

                    return -leftPos.x.CompareTo(rightPos.x) * xDirection;
                });

                return spawns;
            }
            else
            {
                // An empty list counts as missing, so it logs the same error and returns null.
                Debug.LogErrorFormat("Spawn points of type {0} don't exist!", faction.ToString());
                return null;
            }
        }

        /// <summary>
        /// Only a player in the Dead state may respawn; null or any other state gives false.
        /// </summary>
        public override bool CanRequestRespawn(AvatarState playerState)
        {
            if(playerState == null)
            {
                return false;
            }

            // dead player
            if(playerState.CurrentState == AvatarState.State.Dead)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the player back with hpRatio of their health and invulnerability for the configured
        /// respawn time; it returns false and does nothing for a player who is not dead.
        /// </summary>
        public override bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1)
        {
            if(!CanRequestRespawn(playerState))
            {
                return false;
            }

            playerState.Respawn(hpRatio);
            playerState.SetInvulnerabilityForTime(Parameters.heroRespawnInvincibilityTime);

            return true;
        }

        public override void PauseMatch()
        {
            SimpleMenu<MatchPauseMenu>.Show();
        }

        /// <summary>
        /// The resync states reuse the load and init handlers, so a catching-up peer loads assets
        /// and builds the match in the same way a normal peer does.
        /// </summary>
        private void _OnMatchStateChange(MatchManager.State state)
        {
            switch(state)
            {
                case MatchManager.State.SETUP:
                    _OnMatchSetup();
                    break;
                case MatchManager.State.VOTE:
                    _OnMatchVote();
                    break;
                case MatchManager.State.LOAD:
                    _OnMatchLoad();
                    break;
                case MatchManager.State.INIT:
                    _OnMatchInit();
                    break;
                case MatchManager.State.COUNTDOWN:
                    _OnMatchCountdown();
                    break;
                case MatchManager.State.PLAY:
                    _OnMatchPlay();
                    break;
                case MatchManager.State.END:
                    _OnMatchEnd();
                    break;
                case MatchManager.State.RESET:
                    _OnMatchReset();
                    break;
                case MatchManager.State.RESYNC_LOAD:
                    _OnMatchLoad();
                    break;
                case MatchManager.State.RESYNC_INIT:
                    _OnMatchInit();
                    
                    // A resyncing peer joins a match that is already past the intro, so any
                    // running cutscene camera is stopped.
                    GameCameraCutscene  cam = FindObjectOfType<GameCameraCutscene>();

                    if(cam)
                    {
                        cam.Stop();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The handler is removed before it is added so that entering SETUP again never subscribes
        /// it twice. The vote handler is added only on the master, and RESET removes it before the
        /// next SETUP.
        /// </summary>
        protected void  _OnMatchSetup()
        {
            GameManagers.Room.OnPlayerReadyChange   -= _OnPlayerReadyChange;
            GameManagers.Room.OnPlayerReadyChange   += _OnPlayerReadyChange;

            if(GameManagers.Match.IsMaster())
            {
                GameManagers.Room.OnPlayerVoteChange    += _OnPlayerVoteChange;

                // time out
                if(_CanStartLobbyTimer())
                {
                    StartForceVoteTimer();
                }
            }
        }

        protected void  _OnMatchVote()
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            // A player left mid-match while loading, so the master resets; the coroutine below is
            // still started after the reset request.
            if(_invalidMatchState)
            {
                _manager.SetState(MatchManager.State.RESET);
            }

            // The master alone builds the map list and rolls the modifiers, then broadcasts them.
            StartCoroutine(_StartMapVoting());
        }

        protected void  _OnMapSelect(int index)
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            // Waits for the vote results screen before switching to LOAD.
            StartCoroutine(_LoadMatch());
        }

        protected void  _OnMatchLoad()
        {
            // From here until END, an aborting RESET also returns the peer to the lobby state.
            _loadLobbyOnReset = true;

            // Assets load only after the loading screen has faded in; the loaded callback
            // activates the match game state.
            FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, () => 
            {
                assets.Load(_MatchAssetsLoaded, typeof(MatchAssets));
            });
        }

        protected void  _OnMatchCountdown()
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            if(_invalidMatchState)
            {
                _manager.SetState(MatchManager.State.RESET);
            }

            // When this countdown reaches zero, _OnTimerTick moves COUNTDOWN to PLAY.
            _manager.Timer.RunCountdown(Parameters.countdownTimer);
        }

        /// <summary>
        /// Runs on every peer, both for INIT and RESYNC_INIT. It resets the per-match state, then
        /// builds the camera rig, HUD, FX, banners and, on the master, the versus actors from the
        /// loaded assets, then spawns scene actors and characters. The master also stops any lobby
        /// countdown and clears the database first.
        /// </summary>
        protected void   _OnMatchInit()
        {
            if(_manager.IsMaster())
            {

                if(_invalidMatchState)
                {
                    _manager.SetState(MatchManager.State.RESET);
                }

                GameManagers.Match.Timer.StopCountdown();
                DatabaseManager.Instance.Clear();
            }

            // The tables are cleared before characters spawn, so no score event from the last
            // match can carry over into this one.
            _result = MatchResult.NONE;
            _scoreTableTeams.Clear();
            _scoreTablePlayers.Clear();
            _winningScore = scoreToWin;
            _highestPlayerScore = 0;

            WinningTeam = 0;

            _itemDispatchListener.Clear();
            _crownedPlayers.Clear();

            // The view mode must be known before the rig is chosen: the alternate rig is used in
            // third person and the regular rig otherwise.
            _DecideThirdPersonCompatibility();

            VersusMatchAssets    assetsProvider = assets.Get<VersusMatchAssets>();

            if(assetsProvider)
            {
                if(IsUsingThirdPersonView())
                {
                    if(assetsProvider.alternateCameraRig && assetsProvider.alternateCameraRig.@object)
                    {
                        Instantiate(assetsProvider.alternateCameraRig.@object);
                    }
                }
                else
                {
                    if(assetsProvider.cameraRig && assetsProvider.cameraRig.@object)
                    {
                        Instantiate(assetsProvider.cameraRig.@object);
                    }
                }
                
                if(assetsProvider.hudManager)
                {
                    Instantiate(assetsProvider.hudManager);
                }

                if(assetsProvider.fxManager)
                {
                    Instantiate(assetsProvider.fxManager);
                }

                if(assetsProvider.mixerSnapshot)
                {
                    // Moves the audio mixer to the mode's snapshot over one second.
                    assetsProvider.mixerSnapshot.TransitionTo(1);
                }

                assetsProvider.manifests.RegisterAll();

                if(MapManager && MapManager.Assets)
                {
                    MapManager.Assets.manifests.Register<FxManifest>();
                }

                // The flag and actor spawn points come from this collection; when it is missing,
                // no banners or versus actors are spawned.
                _mapTransformsCollection = GameManagers.Match.Mode.MapManager.GetComponent<TransformsCollection>();

                if(_mapTransformsCollection != null)
                {
                    // spawn team banners
                    if(assetsProvider.teamBannerPrefab)
                    {
                        // team 1
                        Transform   banner = _mapTransformsCollection.GetTransform(team1FlagTag);

                        if(banner)
                        {
                            TeamBanner  newBanner;
                            
                            newBanner = Instantiate(assetsProvider.teamBannerPrefab, banner);
                            // Colour 1 and 2 distinguish the two sides when exactly two teams
                            // exist; any other team layout gives both banners colour 3.
                            newBanner.SetTeamColors(ShowTeamBanners ? 1 : 3);

                            // Resets the banner's local transform so it sits exactly on the flag
                            // point.
                            newBanner.transform.Defaults(localOnly: true);
                        }

                        // team 2
                        banner = _mapTransformsCollection.GetTransform(team2FlagTag);

                        if(banner)
                        {
                            TeamBanner  newBanner;

                            newBanner = Instantiate(assetsProvider.teamBannerPrefab, banner);
                            newBanner.SetTeamColors(ShowTeamBanners ? 2 : 3);

                            newBanner.transform.Defaults(localOnly: true);
                        }
                    }

                    // spawn match "versus" actors
                    if(_mapTransformsCollection != null && _manager.IsMaster())
                    {
                        // Only the master spawns versus actors. An actor is skipped when its
                        // prefab is missing or none of its includedInModifiers flags is set in
                        // _mapModifiers. Example: _mapModifiers 0b0101 with actor flags 0b0010
                        // gives 0 and skips it, and when no modifier was rolled at all, every
                        // actor is skipped.
                        for(int i = 0; i < assetsProvider.versusActors.Length; i++)
                        {
                            GameObject  actorPrefab = GameObjectsLibrary.GetObject(assetsProvider.versusActors[i].actor);

                            if(actorPrefab == null || (_mapModifiers & assetsProvider.versusActors[i].includedInModifiers) == 0)
                            {
                                continue;
                            }

                            Transform   spawnPoint = _mapTransformsCollection.GetTransform(assetsProvider.versusActors[i].name);

                            if(spawnPoint == null)
                            {
                                continue;
                            }

                            // A spawn transform with children acts as a group, spawning one actor
                            // at each child; a transform without children gets one actor at its
                            // own position.
                            if(spawnPoint.childCount == 0)
                            {
                                _SpawnModeActor(actorPrefab, spawnPoint);
                            }
                            else
                            {
                                for(int j = 0; j < spawnPoint.childCount; j++)
                                {
                                    _SpawnModeActor(actorPrefab, spawnPoint.GetChild(j));
                                }
                            }
                        }
                    }
                }
            }

            // spawn scene actors
            GameManagers.Actors.SetupSceneActors();
            // Spawning the characters leads to _CharactersSpawnedCallback, which advances INIT to
            // COUNTDOWN.
            GameManagers.Characters.SpawnCharacters(); 

            if(BossArenaActorController.Instance != null)
            {
                // Kill-triggered hazards measure their cooldown from the moment this event reports
                // the controller as usable.
                BossArenaActorController.Instance.OnUsableStateChange += _OnArenaControllerUsableChange;
            }
        }

        private void    _OnArenaControllerUsableChange(bool change)
        {
            // Only the change to usable restarts the cooldown; becoming unusable keeps the old
            // time.
            if(change)
            {
                _lastTrapReadyTime = Time.time;
            }
        }

        protected void  _OnMatchPlay()
        {
            GameManagers.Progression.Multiplayer.StartMatch();

            if(GameManagers.Match.IsMaster())
            {
                // The round timer belongs to the master; reaching zero in PLAY triggers the winner
                // check in _OnTimerTick.
                GameManagers.Match.Timer.RunCountdown(maxRoundLength);
            }
        }

        protected void  _OnMatchEnd()
        {
            GameManagers.Progression.Multiplayer.EndMatch();

            if(!GameManagers.ModeManager.RequestCustomMode)
            {
                // The dispatched items reach _itemDispatchListener, which _LootSequence later
                // reads.
                _lootPolicy.Run(_itemDispatcher);
            }

            if(GameManagers.Match.IsMaster())
            {
                int playerCount = GameManagers.Room.GetPlayerCount();

                // Clears every ready flag, so the next lobby needs everyone to ready up again.
                for(int i = 0; i < playerCount; i++)
                {
                    GameManagers.Room.SetPlayerReady(GameManagers.Room.GetPlayer(i), false);
                }
            }

            // The end sequence activates the lobby itself after its RESET, so the reset must not
            // do it a second time.
            _loadLobbyOnReset = false;

            StartCoroutine(_EndGame());
        }

        protected void  _CharactersSpawnedCallback()
        {
            // Character spawning is what moves these waiting states on; outside them the callback
            // does nothing.
            if(GameManagers.Match.GetState() == MatchManager.State.VOTE || 
               GameManagers.Match.GetState() == MatchManager.State.LOAD ||
               GameManagers.Match.GetState() == MatchManager.State.INIT ||
               GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
            {
                GameManagers.Match.NextState();
            }
        }

        /// <summary>
        /// Brings the mode back to a clean lobby. Every peer drops the map options and spawn points
        /// and clears the match entities; the master also unhooks the ready and vote handlers,
        /// clears every player's ready flag, sets every vote to -1 and stops the timers. An aborted
        /// match then activates the lobby, and the state returns to SETUP, the only target allowed
        /// from RESET.
        /// </summary>
        protected void  _OnMatchReset()
        {
            _invalidMatchState = false;
            _spawnPoints?.Clear();
            MapOptions = null;

            if(GameManagers.Match.IsMaster())
            {
                Debug.LogWarning("[MatchMode] Resetting match mode!");

                GameManagers.Room.OnPlayerReadyChange   -= _OnPlayerReadyChange;
                GameManagers.Room.OnPlayerVoteChange    -= _OnPlayerVoteChange;

                int playerCount = GameManagers.Room.GetPlayerCount();

                for(int i = 0; i < playerCount; i++)
                {
                    GameManagers.Room.SetPlayerReady(GameManagers.Room.GetPlayer(i), false);
                    GameManagers.Room.SetPlayerVote(GameManagers.Room.GetPlayer(i), -1);
                }

                GameManagers.Match.Timer.StopCountdown();
                GameManagers.Match.Timer.PauseStopwatch();
                GameManagers.Match.Timer.ResetStopwatch();
                _forceReadyTimerRunning = false;
            }

            ClearMatchEntities();

            if(_loadLobbyOnReset)
            {
                GameState<GameStateLobby>.Activate();
            }

            _manager.SetState(MatchManager.State.SETUP);
        }

        /// <summary>
        /// Master-only, and it acts only when the countdown reaches exactly zero; the state at that
        /// moment decides what the timeout means.
        /// </summary>
        private void    _OnTimerTick(float time)
        {
            // time is 0
            if(time == 0)
            {
                switch(_manager.GetState())
                {
                    case MatchManager.State.LOAD:
                    case MatchManager.State.INIT:
                    case MatchManager.State.READY:
                        break;
                    case MatchManager.State.SETUP:

                        // The lobby countdown expired: the match moves to VOTE only when heroes
                        // are present on at least two teams, otherwise the timer just stops.
                        StopForceVoteTimer(_AreAnyVikingsPresent(true));

                        break;
                    case MatchManager.State.COUNTDOWN:

                        _manager.SetState(MatchManager.State.PLAY);

                        break;
                    case MatchManager.State.VOTE:

                        // The vote time is up, so a map is picked from the current votes even if
                        // not everyone has voted.
                        _CheckSelectMap(true);

                        break;
                    case MatchManager.State.PLAY:
                        // match is over, find out who has won
                        // find the highest score

                        int highestScore = 0;
                        int highestTeam = 0;
                        int highestTeamsCount = 0;

                        // A team counts towards the tie count only when it matches the best score
                        // so far, and a strictly higher score resets the count to 1. Example:
                        // {1:7, 2:7} gives count 2, while {1:7, 2:5} gives count 1 with team 1.
                        foreach(KeyValuePair<int, int> factionScore in _scoreTableTeams)
                        {
                            if(factionScore.Value > highestScore)
                            {
                                highestScore    = factionScore.Value;
                                highestTeam     = factionScore.Key;
                                highestTeamsCount = 1;
                            }
                            else if(factionScore.Value == highestScore)
                            {
                                highestTeamsCount++;
                            }
                        }

                        // One clear leader ends the match on time. Otherwise, with ties, an empty
                        // table or no team above 0, sudden death starts: {1:7, 2:7} sets the
                        // target to 8, and an empty table sets it to 1.
                        if(highestTeamsCount == 1)
                        {
                            GameManagers.Events.Trigger("TimesUp", null);
                            _StopMatch();
                        }
                        else
                        {
                            GameManagers.Events.Trigger("SuddenDeath", null);
                            _winningScore = highestScore + 1;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the master. With fewer than two candidate maps it rolls modifiers and selects
        /// the first map without a vote. Otherwise it packs the map indices followed by one rolled
        /// modifier set per map, waits voteStartTimer, broadcasts them and starts the vote
        /// countdown. Example: maps [4, 7, 2] become [4, 7, 2, m0, m1, m2].
        /// </summary>
        private IEnumerator _StartMapVoting()
        {
            // Waits one frame after VOTE is entered before reading the map list.
            yield return null;

            int[]   mapsOptions = GameManagers.Match.GetNextMapsList();

            if(mapsOptions.Length < 2)
            {
                _mapModifiers = _GetRandomMapModifiers();

                _manager.SelectMap(mapsOptions[0]);
                yield break;
            }

            IntArrayEventData   mapData = new IntArrayEventData(mapsOptions.Length * 2);

            for(int i = 0; i < mapsOptions.Length; i++)
            {
                mapData.values[i] = mapsOptions[i];
                mapData.values[i + mapsOptions.Length] = (int)_GetRandomMapModifiers();
            }

            yield return new WaitForSeconds(Parameters.voteStartTimer);

            _modeEventsChannel.TriggerEvent(e_mapOptions, mapData);
            _manager.Timer.RunCountdown(Parameters.voteTimer);
        }

        /// <summary>
        /// Starts from no flags and ORs in each option whose chance beats a fresh Random.value, so
        /// every option is rolled on its own per call.
        /// </summary>
        private MapModifiers _GetRandomMapModifiers()
        {
            MapModifiers    modifiers = 0;

            for(int i = 0; i < mapModifiers.Length; i++)
            {
                if(mapModifiers[i].chance > Random.value)
                {
                    modifiers |= mapModifiers[i].mapModifier;
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Counts human votes into four slots; bots and votes outside 0 to 3 are ignored. Each slot
        /// starts at -1, so a slot with one vote reads 0. With forceSelect, the slots tied at the
        /// top that have an offered map are collected, one of them is picked at random, and its
        /// modifiers and map index are applied.
        /// </summary>
        private void    _CheckSelectMap(bool forceSelect = false)
        {
            List<int>   votes = new List<int>(4) { -1, -1, -1, -1 };
            int         totalVotes = 0;
            int         playerCount = GameManagers.Room.GetPlayerCount();

            for(int i = 0; i < playerCount; i++)
            {
                IGameRoomPlayer player = GameManagers.Room.GetPlayer(i);

                if(player.IsBot())
                {
                    continue;
                }

                int     vote = player.Vote;

                if(vote >= 0 && vote < votes.Count)
                {
                    votes[vote]++;
                    totalVotes++;
                }
            }

            if(forceSelect)
            {
                // make a random pick of all maps with highest votes
                int     maxVote = -2;
                List<int> maxVoteIndexes = new List<int>();
                
                for(int i = 0; i < votes.Count; i++)
                {
                    if(votes[i] > maxVote)
                    {
                        maxVote = votes[i];
                    }
                }
                
                for(int i = 0; i < votes.Count; i++)
                {
                    // Example: with three offered maps and no votes, all four slots are -1, so
                    // slots 0, 1 and 2 tie and one of the three maps is drawn; slot 3 is left out
                    // because it has no map.
                    if(votes[i] == maxVote && i < MapOptions.Length)
                    {
                        maxVoteIndexes.Add(i);
                    }
                }
                
                // Random.Range with int arguments excludes the upper bound, so every collected
                // index can be drawn.
                int     rndMap = Random.Range(0, maxVoteIndexes.Count);

                // The same index chooses both the modifiers and the map, keeping the pair that was
                // broadcast together.
                _mapModifiers   = (MapModifiers)MapModifiers[maxVoteIndexes[rndMap]];
                
                _manager.SelectMap(MapOptions[maxVoteIndexes[rndMap]]);
            }
        }

        private IEnumerator _LoadMatch()
        {
            yield return new WaitForSeconds(Parameters.voteResultsTimer);

            _manager.SetState(MatchManager.State.LOAD);
        }

        private void    _SpawnModeActor(GameObject actorPrefab, Transform parentTransform)
        {
            // The actor takes the world position and rotation of the given transform.
            GameManagers.Actors.Spawn(EntityId.Invalid, actorPrefab, parentTransform.position, parentTransform.rotation);
        }

        /// <summary>
        /// Reacts only to a player becoming ready. On the master in SETUP, once all humans are
        /// ready and heroes are on two teams, it goes straight to VOTE when nobody is unassigned,
        /// and otherwise warns and shortens the countdown. A local player in DESYNC whose group is
        /// ready moves to the next state, unless the server is already at END.
        /// </summary>
        private void    _OnPlayerReadyChange(IGameRoomPlayer p)
        {
            // interested only when a player is ready
            if(!p.IsReady)
            {
                return;
            }

            MatchManager.State  state = _manager.GetState();

            if(_manager.IsMaster() && state == MatchManager.State.SETUP && _ArePlayersReady())
            {
                bool    hasPlayersToAssign = GameManagers.Room.GetUnassignedPlayersCount() > 0;

                // there are no players to assign
                // go straight to voting
                if(!hasPlayersToAssign)
                {
                    StopForceVoteTimer(true);
                }
                // alert current timer / start 10 seconds timer
                else
                {
                    GameManagers.Match.Timer.SendTimeWarning(GameTimer.Warning.ALL_READY);

                    if(GameManagers.Match.Timer.GetCountdownTime() > readyTimeAfterReady)
                    {
                        GameManagers.Match.Timer.SetCountdownTime(readyTimeAfterReady);
                    }
                }
            }
            else if(state == MatchManager.State.DESYNC && _manager.GetStateServer() != MatchManager.State.END && 
                GameManagers.Room.IsGroupReady(p.GroupId) && GameManagers.Room.IsLocal(p))
            {
                // ready to go
                _manager.NextState();
            }
        }

        private void    _OnPlayerVoteChange(IGameRoomPlayer p)
        {}

        /// <summary>
        /// Master-only. In SETUP, a group other than 0 restarts the lobby countdown: it is stopped
        /// without forcing a vote, then started again from the full readyTime if the start
        /// conditions hold. A group joining during VOTE sends a warning and resets, so the vote
        /// starts over with the new group in the room.
        /// </summary>
        private void    _OnGroupJoin(string moniker, int size, int groupId)
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            // allow reset to lobby state
            if(GameManagers.Match.GetState() == MatchManager.State.SETUP)
            {
                if(groupId != 0) // it's certainly not me
                {
                    StopForceVoteTimer(false);

                    // only start timer if we start from 1 player
                    if(_CanStartLobbyTimer())
                    {
                        StartForceVoteTimer();
                    }
                }
            }
            else if(GameManagers.Match.GetState() == MatchManager.State.VOTE)
            {
                GameManagers.Match.Timer.SendTimeWarning(GameTimer.Warning.NEW_PLAYER);
                GameManagers.Match.SetState(MatchManager.State.RESET);
            }
        }

        /// <summary>
        /// Also runs on clients, but StopForceVoteTimer returns at once there. If all remaining
        /// humans are ready and nobody is unassigned, SETUP goes straight to VOTE. Otherwise the
        /// countdown stops once at most one human or at most one group is left.
        /// </summary>
        private void    _OnGroupLeave(string moniker, int size, int groupId)
        {
            int unassignedPlayers = GameManagers.Room.GetUnassignedPlayersCount();

            // it's safe to go all ready
            if(GameManagers.Room.AreHumanPlayersReady() && unassignedPlayers == 0)
            {
                if(_manager.GetState() == MatchManager.State.SETUP)
                {
                    StopForceVoteTimer(true);
                }

                return;
            }

            if(GameManagers.Room.FindPlayers(p => !p.IsBot()).Count <= 1 || GameManagers.Room.GetGroupCount() <= 1)
            {
                StopForceVoteTimer(false);
            }  
        }

        /// <summary>
        /// A null player is treated as a human; only bots are ignored. A join during SETUP may
        /// start the lobby countdown.
        /// </summary>
        private void    _OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            if(player != null && player.IsBot())
            {
                return;
            }

            if(_manager.GetState() == MatchManager.State.SETUP)
            {
                if(_CanStartLobbyTimer())
                {
                    StartForceVoteTimer();
                }
            }
        }

        /// <summary>
        /// Master-only, and bots are ignored. Mid-match, if the leaving human leaves fewer than two
        /// teams, the match is marked invalid and reset, except during LOAD, where the flag waits
        /// for INIT or COUNTDOWN to act on it. In SETUP the countdown stops once its start
        /// conditions no longer hold.
        /// </summary>
        private void    _OnPlayerLeave(IGameRoomPlayer player)
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            if(player.IsBot())
            {
                return;
            }

            MatchManager.State  state = _manager.GetState();

            if(state == MatchManager.State.LOAD  ||
                state == MatchManager.State.INIT  ||
                state == MatchManager.State.VOTE  ||
                state == MatchManager.State.COUNTDOWN  ||
                state == MatchManager.State.PLAY)
            {
                bool    presentTeams = GetPresentTeamsCount(player) >= 2;

                // it's not valid anymore
                if(!presentTeams)
                {
                    _invalidMatchState = true;
                }

                // reset for sure
                // we don't want to interrupt the players while they are loading
                if(state != MatchManager.State.LOAD && _invalidMatchState)
                {
                    _manager.SetState(MatchManager.State.RESET);
                }
            }

            // stop timer and wait for remaining players to gather
            if(state == MatchManager.State.SETUP)
            {
                if(!_CanStartLobbyTimer())
                {
                    StopForceVoteTimer(false);
                }
            }
        }

        /// <summary>
        /// Master-only. It rebroadcasts every team score and every player score that still has a
        /// hero entity, so a resyncing peer rebuilds its tables through the usual _OnModeEvent
        /// path.
        /// </summary>
        private void    _OnResyncReq(IEventData eventData)
        {
            foreach(KeyValuePair<int, int> factionScore in _scoreTableTeams)
            {
                _modeEventsChannel.TriggerEvent(e_teamScore, new Vector2EventData(new Vector2(factionScore.Key, factionScore.Value)));
            }

            foreach(KeyValuePair<IGameRoomPlayer, int> playerScore in _scoreTablePlayers)
            {
                PlayerEntity player = PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer == playerScore.Key);

                if(player != null)
                {
                    _modeEventsChannel.TriggerEvent(e_playerScore, new Vector2EventData(new Vector2(player.Id.Value, playerScore.Value)));
                }
            }
        }

        /// <summary>
        /// Runs once the match assets have loaded, after the loading screen faded in.
        /// </summary>
        private void    _MatchAssetsLoaded(Object assetObject)
        {
            GameState<GameStateMatch>.Activate();
        }

        private bool    _ArePlayersReady()
        {
            // bots are not included, only human players are used to determine if we should continue

            if(!GameManagers.Room.AreHumanPlayersReady())
            {
                return false;
            }

            // Readiness alone is not enough; heroes must also fill at least two teams.
            if(!_AreAnyVikingsPresent(true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs a hero-faction player, counting bots only when includeBots is true, and at least
        /// two teams with players; every call here passes true.
        /// </summary>
        private bool    _AreAnyVikingsPresent(bool includeBots = false)
        {
            return 
                GameManagers.Room.FindPlayer(p => (includeBots ? true : !p.IsBot()) &&
                                                  p.Faction == PlayerFaction.HERO) != null &&
                GetPresentTeamsCount() >= 2;
        }

        /// <summary>
        /// Does nothing once the match is at END. It stops the timer and takes as winner the first
        /// team found with the strictly highest positive score; if no team is above 0, no result
        /// event is sent and WinningTeam stays as it was. It then stores the players' customization
        /// and moves to END.
        /// </summary>
        private void    _StopMatch(IGameRoomPlayer matchEnder = null)
        {
            if(_manager.GetState() != MatchManager.State.END)
            {
                _manager.Timer.StopCountdown();

                // match is over, find out who has won
                // find the highest score

                int highestScore = 0;
                int highestTeam = -1;

                foreach(KeyValuePair<int, int> factionScore in _scoreTableTeams)
                {
                    if(factionScore.Value > highestScore)
                    {
                        highestTeam     = factionScore.Key;
                        highestScore    = factionScore.Value;
                    }
                }

                if(highestTeam != -1)
                {
                    WinningTeam = highestTeam;

                    // The entity of the player who ended the match, used for the camera focus.
                    // Without a matchEnder (timeout or console) this usually finds no entity, and
                    // the id sent is -1.
                    PlayerEntity matchPlayerToCenterOn = PlayerEntity.allHeroPlayers.Find(p => p.AvatarState.player.character.RoomPlayer == matchEnder);

                    // Payload: x is the team, y its score, and z the hero entity id to focus on or
                    // -1; _OnModeEvent reads it in that layout.
                    _modeEventsChannel.TriggerEvent(e_matchResult, new Vector3EventData(new Vector3(highestTeam, highestScore, (matchPlayerToCenterOn != null ? (int)matchPlayerToCenterOn.Id.Value : -1))));
                }

                // register customization config
                CustomizationJsonWrap   customizationWrap = new CustomizationJsonWrap();

                int                     localPlayerCount = GameManagers.Room.GetPlayerCount();

                for(int i = 0; i < localPlayerCount; i++)
                {
                    IPlayerCharacter    playerCharacter = GameManagers.Characters.GetPlayerCharacter(GameManagers.Room.GetPlayer(i));

                    if(playerCharacter != null)
                    {
                        customizationWrap.AddPlayer(playerCharacter);
                    }
                }

                DatabaseManager.Instance.AddCustomizationConfig(customizationWrap.ToJson());

                _manager.SetState(MatchManager.State.END);
            }
        }

        /// <summary>
        /// Master-only, and a countdown that is already running is left alone, so repeated joins do
        /// not extend it.
        /// </summary>
        public void StartForceVoteTimer()
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            if(_forceReadyTimerRunning)
            {
                return;
            }

            GameManagers.Match.Timer.RunCountdown(readyTime);
            _forceReadyTimerRunning = true;
        }

        /// <summary>
        /// Master-only. It stops the countdown and clears the running flag; with forceReady it also
        /// moves the match to VOTE.
        /// </summary>
        public void StopForceVoteTimer(bool forceReady)
        {
            if(!GameManagers.Match.IsMaster())
            {
                return;
            }

            _forceReadyTimerRunning = false;
            GameManagers.Match.Timer.StopCountdown();
    
            if(forceReady)
            {
                _manager.SetState(MatchManager.State.VOTE);
            }
        }

        public bool IsUsingThirdPersonView()
        {
            return _thirdPersonCompatible;
        }

        /// <summary>
        /// Third person applies only when the setting is on and exactly one local human is present
        /// whose faction is not HERO. Each local human adds one, and a local hero sets the count to
        /// 2. Example: one local non-hero gives 1 and third person, one local hero gives 2 and no
        /// third person, and two local humans give at least 2.
        /// </summary>
        private void    _DecideThirdPersonCompatibility()
        {
            if(GameManagers.Platform.GameSettings.preferThirdPersonSinglePlayer.Value)
            {
                int localPlayers = 0;

                GameManagers.Room.FindPlayer(p => 
                {
                    if(p.IsHuman() && GameManagers.Room.IsLocal(p))
                    {
                        localPlayers++;

                        // covers costume menu
                        if(p.Faction == PlayerFaction.HERO)
                        {
                            localPlayers = 2;
                        }
                    }

                    return false;
                });

                _thirdPersonCompatible = localPlayers == 1;
            }
            else
            {
                // always false
                _thirdPersonCompatible = false;
            }
        }

        /// <summary>
        /// The console commands cast the active mode to this class, so they work only while it is
        /// the running mode.
        /// </summary>
        [ConsoleCmd]
        public static void EndGame()
        {
            ((VikingsVsVikingsMode)GameManagers.Match.Mode)._StopMatch();
        }

        [ConsoleCmd]
        public static void EnrageViking(int index)
        {
            // Out-of-range indices are ignored rather than thrown.
            if(index < 0 || index >= PlayerEntity.allHeroPlayers.Count)
                return;

            // Passes the largest float so the rage increase fills it in one step, whatever the
            // current value.
            PlayerEntity.allHeroPlayers[index].AvatarState.IncreaseRage(float.MaxValue);
        }

        [ConsoleCmd]
        public static void VikingAbility(int index)
        {
            if(index < 0 || index >= PlayerEntity.allHeroPlayers.Count)
                return;

            PlayerEntity.allHeroPlayers[index].AvatarState.CooldownRemaining = 0;
        }

        [ConsoleCmd]
        public static void StopVoteTimer(bool forceReady)
        {
            ((VikingsVsVikingsMode)GameManagers.Match.Mode).StopForceVoteTimer(forceReady);
        }

        [ConsoleCmd]
        public static void StartVoteTimer()
        {
            ((VikingsVsVikingsMode)GameManagers.Match.Mode).StartForceVoteTimer();
        }

        /// <summary>
        /// Waits endGameDelay, then writes the stats of each local human while the characters still
        /// exist, because _UpdatePersistentData looks them up, and only then destroys characters
        /// and actors and starts the cinematic.
        /// </summary>
        private IEnumerator _EndGame()
        {
            yield return new WaitForSeconds(endGameDelay);

            // update persistent data
            for(int i = GameManagers.Room.GetPlayerCount() - 1; i >= 0; i--)
            {
                _UpdatePersistentData(GameManagers.Room.GetPlayer(i));
            }

            GameManagers.Characters.DestroyCharacters();
            GameManagers.Actors.DestroyAll();

            _ShowCinematic();
        }

        /// <summary>
        /// Only local humans with a character and a matching avatar card in their inventory are
        /// updated. The match counter always gains 1, and the win counter gains 1 on a win and 0
        /// otherwise. Only winners trigger the progress event naming the changed key. Gadget ids 1
        /// to 6 each add 1 to their own key, any other id adds nothing, and the card is then saved.
        /// </summary>
        private void    _UpdatePersistentData(IGameRoomPlayer player)
        {
            if(!player.IsHuman() || !GameManagers.Room.IsLocal(player))
            {
                return;
            }

            IPlayerCharacter                playerCharacter = GameManagers.Characters.GetPlayerCharacter(player);

            if(playerCharacter == null)
            {
                return;
            }

            IItemContainer  localInventory = GameManagers.Inventory.GetUserItems(player);
            ItemAvatarCard    playerHeroAvatarCard = localInventory.GetItem(GameManagers.Inventory.Database.GetItemInfo(playerCharacter.Parameters.itemInfoId)) as ItemAvatarCard;

            if(playerHeroAvatarCard == null)
            {
                return;
            }

            List<string>    dirtyPersistentData = new List<string>();

            playerHeroAvatarCard.IncreasePersistentValue("mVvV", 1);

            // Compares against GetWinningTeam, so when no team won (0), no player with a team id
            // other than 0 is counted as a winner.
            bool    winner = GetWinningTeam() == player.TeamId;

            playerHeroAvatarCard.IncreasePersistentValue("wVvV", winner ? 1 : 0);

            // notify server
            if(winner)
            {
                dirtyPersistentData.Add("wVvV");

                GameManagers.Events.Trigger("ChrProgUpd", Events.ItemDataUpdateEvent.Create(player, playerHeroAvatarCard, dirtyPersistentData));
            }
                    
            switch(playerCharacter.Description.gadgetId)
            {
                case 1: playerHeroAvatarCard.IncreasePersistentValue("shieldVvV", 1); break;
                case 2: playerHeroAvatarCard.IncreasePersistentValue("blowVvV", 1); break;
                case 3: playerHeroAvatarCard.IncreasePersistentValue("healVvV", 1); break;
                case 4: playerHeroAvatarCard.IncreasePersistentValue("ropeVvV", 1); break;
                case 5: playerHeroAvatarCard.IncreasePersistentValue("poisonVvV", 1); break;
                case 6: playerHeroAvatarCard.IncreasePersistentValue("berserksVvV", 1); break;
            }

            playerHeroAvatarCard.SavePersistentValue();
        }

        /// <summary>
        /// The result is set to HERO_WIN by the result event whenever a team above 0 won. In that
        /// case both flags are hidden and the victory cutscene plays, continuing through
        /// _OnCinematicEnded when it finishes. Any other result skips the cinematic and goes
        /// straight on.
        /// </summary>
        private void    _ShowCinematic()
        {
            MatchAssets cinematicAssetsProvider = assets.Get<MatchAssets>();


            switch(_result)
            {
                case MatchResult.HERO_WIN:
                {
                    if(cinematicAssetsProvider.heroCinematic && cinematicAssetsProvider.heroCinematic.@object)
                    {
                        // make sure our team flags don't get in the cinematic
                        if(_mapTransformsCollection != null)
                        {
                            Transform   flag = _mapTransformsCollection.GetTransform(team2FlagTag);

                            if(flag != null)
                            {
                                flag.gameObject.SetActive(false);
                            }

                            flag = _mapTransformsCollection.GetTransform(team1FlagTag);

                            if(flag != null)
                            {
                                flag.gameObject.SetActive(false);
                            }
                        }

                        GameCutscene    cutscene = Instantiate(cinematicAssetsProvider.heroCinematic.@object as GameObject).GetComponent<GameCutscene>();
                        cutscene.OnFinished = _OnCinematicEnded;
                        cutscene.Play();

                        break;
                    }
                    else
                    {
                        Debug.LogError("Cannot find hero victory cinematic in match assets!");
                    }
                }
                break;
                
                default:
                    // Cleared so that the RESET issued after the loot sequence does not activate
                    // the lobby as well as the loot callback.
                    _loadLobbyOnReset = false;

                    _OnCinematicEnded();
                    break;
            }
        }

        /// <summary>
        /// Runs the loot sequence, then resets the match and activates the lobby state.
        /// </summary>
        private void    _OnCinematicEnded()
        {
            StartCoroutine(_LootSequence(delegate 
            {
                _manager.SetState(MatchManager.State.RESET);
                GameState<GameStateLobby>.Activate();
            }));
        }

        /// <summary>
        /// Plays the loot cutscene only when items were dispatched and the cutscene asset exists.
        /// It marks a victory when some local human is on the winning team, waits until the
        /// cutscene stops playing and destroys it. OnCompleted runs in every case, so the match
        /// still returns to the lobby without loot.
        /// </summary>
        private IEnumerator _LootSequence(System.Action OnCompleted)
        {
            if(_itemDispatchListener.GetItems().Count != 0)
            {
                MatchAssets matchAssetsProvider = assets.Get<MatchAssets>();

                if(matchAssetsProvider.lootCinematic && matchAssetsProvider.lootCinematic.@object)
                {
                    GameObject      introCinematic = Instantiate(matchAssetsProvider.lootCinematic.@object as GameObject);

                    LootCutscene    lootCutscene = introCinematic.GetComponent<LootCutscene>();

                    lootCutscene.Items = _itemDispatchListener.GetItems();

                    int     wonTeam = GameManagers.Match.Mode.GetWinningTeam();
                    
                    IGameRoomPlayer     player = GameManagers.Room.FindLocalPlayer(p => p.TeamId == wonTeam && p.IsHuman());

                    lootCutscene.SetVictoryStatus(player != null);

                    lootCutscene.Play();

                    // Yields each frame until the cutscene reports that it is no longer playing.
                    yield return new WaitWhile(() => lootCutscene.IsPlaying());

                    Destroy(lootCutscene.gameObject);
                }
            }
            
            if(OnCompleted != null)
            {
                OnCompleted();
            }
        }

        /// <summary>
        /// True only in online mode with at least one human, more than one group and heroes on at
        /// least two teams; offline play never starts the lobby countdown.
        /// </summary>
        private bool    _CanStartLobbyTimer()
        {
            if(GameManagers.ModeManager.IsOnlineMode())
            {
                if(GameManagers.Room.FindPlayer(p => !p.IsBot()) != null && GameManagers.Room.GetGroupCount() > 1)
                {
                    return _AreAnyVikingsPresent(true);
                }
            }

            return false;
        }

        /// <summary>
        /// Receives every mode event on every peer. The master already holds the authoritative
        /// tables, so only clients overwrite their entries; both then raise the public events.
        /// Player scores are matched back to a hero entity by id, and updates for unknown entities
        /// are dropped.
        /// </summary>
        protected override void _OnModeEvent(int eventId, IEventData data)
        {
            base._OnModeEvent(eventId, data);

            switch(eventId)
            {
                case e_teamScore:
                {
                    Vector2EventData    scoreEvent = data as Vector2EventData;

                    if(scoreEvent == null)
                    {
                        return;
                    }

                    // The team id and score come back from float components; the master sent them
                    // as ints, so the casts restore them.
                    int team    = (int)scoreEvent.value.x;
                    int score   = (int)scoreEvent.value.y;

                    if(!GameManagers.Match.IsMaster())
                    {
                        if(_scoreTableTeams.ContainsKey(team))
                        {
                            _scoreTableTeams[team] = score;
                        }
                        else
                        {
                            _scoreTableTeams.Add(team, score);
                        }
                    }

                    OnTeamScoreUpdated?.Invoke(team, score);
                }
                break;
                case e_playerScore:
                {
                    Vector2EventData    scoreEvent = data as Vector2EventData;

                    if(scoreEvent == null)
                    {
                        return;
                    }

                    PlayerEntity player = PlayerEntity.allHeroPlayers.Find(p => p.Id.Value == scoreEvent.value.x);

                    if(player == null)
                    {
                        return;
                    }

                    if(!GameManagers.Match.IsMaster())
                    {
                        if(_scoreTablePlayers.ContainsKey(player.character.RoomPlayer))
                        {
                            _scoreTablePlayers[player.character.RoomPlayer] = (int)scoreEvent.value.y;
                        }
                        else
                        {
                            _scoreTablePlayers.Add(player.character.RoomPlayer, (int)scoreEvent.value.y);
                        }
                    }

                    // The whole player table is scanned after each update, so the highest score
                    // only rises within a match and returns to 0 at INIT.
                    foreach(KeyValuePair<IGameRoomPlayer, int> playerScore in _scoreTablePlayers)
                    {
                        if(playerScore.Value > _highestPlayerScore)
                        {
                            _highestPlayerScore = playerScore.Value;
                        }
                    }

                    // The crown plays locally the first time a player gets any score update in a
                    // match, including a negative one.
                    if(!_crownedPlayers.Contains(player.character.RoomPlayer))
                    {
                        GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.crown, new GameFxManager.PlayFxData(player.Id, null), out _, player.AvatarState.transform);

                        _crownedPlayers.Add(player.character.RoomPlayer);
                    }

                    OnPlayerScoreUpdated?.Invoke(player.character.RoomPlayer, (int)scoreEvent.value.y);
                }
                break;
                case e_matchResult:
                {
                    Vector3EventData    resultEvent = data as Vector3EventData;

                    int team = (int)resultEvent.value.x;

                    // A team above 0 marks a hero win for the cinematic. Clients also copy the
                    // winning team's score, and they use that same team score as the highest
                    // player score.
                    if(team > 0)
                    {
                        WinningTeam = team;
                        Result = MatchResult.HERO_WIN;

                        if(!GameManagers.Match.IsMaster())
                        {
                            int score       = (int)resultEvent.value.y;

                            if(_scoreTableTeams.ContainsKey(team))
                            {
                                _scoreTableTeams[team] = score;
                            }
                            else
                            {
                                _scoreTableTeams.Add(team, score);
                            }

                            _highestPlayerScore = (int)resultEvent.value.y;
                        }

                        // z holds the entity id of the player who ended the match, or -1 when
                        // there is none; when that entity is found here, the camera focuses on its
                        // avatar geometry.
                        if((int)resultEvent.value.z >= 0)
                        {
                            EntityId    playerEntityId = new EntityId((uint)resultEvent.value.z);

                            PlayerEntity entity = PlayerEntity.allHeroPlayers.Find(p => p.Id == playerEntityId);

                            if(entity != null)
                            {
                                GameCamera.instance?.PlayEvent(GameCamera.GameCameraEvent.FocusTargetGeneric, GameCamera.FocusTargetData.Create(entity.AvatarState.avatar.Geometry));
                            }
                        }
                    }
                }
                break;
                case e_mapOptions:
                {
                    IntArrayEventData   mapData = data as IntArrayEventData;

                    // The array holds the map indices in its first half and their modifier flags
                    // in its second half. Example: a length of 6 gives offset 3, so MapOptions is
                    // [0..2] and MapModifiers is [3..5].
                    int                 offsetIndex = (mapData.Length / 2);

                    MapOptions          = new int[offsetIndex];
                    MapModifiers        = new int[offsetIndex];

                    for(int i = 0; i < offsetIndex; i++)
                    {
                        MapOptions[i] = mapData[i];
                        MapModifiers[i] = mapData[i + offsetIndex];
                    }
                }
                break;
                default:
                    break;
            }
        }
    }
}
