/*
 * Runs a boss-versus-vikings match as a MatchMode: Start registers the allowed MatchManager state
 * transitions, and _OnMatchStateChange calls a handler for each state as the match moves from
 * SETUP through VOTE, LOAD, INIT, COUNTDOWN and PLAY to END and back through RESET. The master
 * drives the flow with the match timer. Its zero tick forces the ready vote, the map choice or the
 * start of play, while room join, leave and ready events can start, shorten or stop that timer or
 * reset the match. Shared values such as the life pool, the result, the map options and the boss
 * killer travel on the mode event channel and are applied in _OnModeEvent. At the end it updates
 * per-character progression for local players, plays a victory cinematic and a loot sequence, then
 * resets to the lobby. Static console commands end the match or change rage, cooldowns, boss
 * health and the life pool.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.UI;
using TalviNix.DevCon;

namespace TalviNix
{
    /// <summary>
    /// Match mode with one boss faction against a team of vikings, with map voting and an optional
    /// third-person camera.
    /// </summary>
    public class BossVsVikingsMode : MatchMode, IMatchVersusBoss, IMatchWithMapVoting, IThirdPersonViewMode
    {
        // Mode specific methods

#region DEV-CON Commands

        [ConsoleCmd]
        public static void EndGame(int winingFaction)
        {
            ((BossVsVikingsMode)GameManagers.Match.Mode).Result = (MatchResult)winingFaction;
            // The integer is cast straight to MatchResult and END is set directly, so unlike
            // _StopMatch this sends no result or boss-killer event and does not stop the
            // countdown.
            GameManagers.Match.SetState(MatchManager.State.END);
        }

        [ConsoleCmd]
        public static void EnrageBoss()
        {
            // Only the instance that is master of the boss applies the change; passing
            // float.MaxValue asks IncreaseRage for the largest possible rise.
            if (BossPlayer.instance && BossPlayer.instance.isMaster)
            {
                BossPlayer.instance.avatarState.IncreaseRage(float.MaxValue);
            }
        }

        [ConsoleCmd]
        public static void EnrageViking(int index)
        {
            // Out-of-range indices are ignored, so -1 or an index equal to the hero count does
            // nothing instead of throwing.
            if (index < 0 || index >= PlayerEntity.allHeroPlayers.Count) { return; }
            PlayerEntity.allHeroPlayers[index].AvatarState.IncreaseRage(float.MaxValue);
        }

        [ConsoleCmd]
        public static void VikingAbility(int index)
        {
            if (index < 0 || index >= PlayerEntity.allHeroPlayers.Count) { return; }
            // Zeroing CooldownRemaining makes that viking's ability usable at once.
            PlayerEntity.allHeroPlayers[index].AvatarState.CooldownRemaining = 0f;
        }

        /// <summary>
        /// Casts the active mode to this class; forceReady true also moves the master straight to
        /// VOTE, as StopForceVoteTimer does.
        /// </summary>
        [ConsoleCmd]
        public static void StopVoteTimer(bool forceReady)
        {
            ((BossVsVikingsMode)GameManagers.Match.Mode).StopForceVoteTimer(forceReady);
        }

        [ConsoleCmd]
        public static void StartVoteTimer()
        {
            ((BossVsVikingsMode)GameManagers.Match.Mode).StartForceVoteTimer();
        }

        /// <summary>
        /// Going through the LifePoolCount setter clamps negative values to 0 and raises the
        /// LifePoolCount game event, but nothing is sent on the mode event channel.
        /// </summary>
        [ConsoleCmd]
        public static void Lifepool(int value)
        {
            (GameManagers.Match.Mode as BossVsVikingsMode).LifePoolCount = value;
        }

        [ConsoleCmd]
        public static void BossUpgrade()
        {
            if (BossPlayer.instance && BossPlayer.instance.isMaster)
            {
                // Puts hit points one below upgradeAtPercentage times MaxHitPoints; with 0.5 and
                // 1000 the boss is left at 499.
                BossPlayer.instance.avatarState.HitPoints = BossPlayer.instance.avatarState.Params.upgradeAtPercentage * BossPlayer.instance.avatarState.MaxHitPoints - 1f;
            }
        }

        [ConsoleCmd]
        public static void BossMidRage()
        {
            if (BossPlayer.instance && BossPlayer.instance.isMaster)
            {
                // Adds half of maxRagePoints, so with 100 max rage the boss gains 50.
                BossPlayer.instance.avatarState.IncreaseRage(BossPlayer.instance.avatarState.maxRagePoints / 2f);
            }
        }

        [ConsoleCmd]
        public static void BossAbility()
        {
            if (BossPlayer.instance && BossPlayer.instance.isMaster)
            {
                // Clears the shared cooldown and both gadget cooldowns; the casts assume the boss
                // avatar state is a BossAvatarState.
                BossPlayer.instance.AvatarState.CooldownRemaining = 0f;
                ((BossAvatarState)BossPlayer.instance.AvatarState).PrimaryGadgetCd = 0f;
                ((BossAvatarState)BossPlayer.instance.AvatarState).SecondaryGadgetCd = 0f;
            }
        }

        #endregion

        #region Parameters 

        [Header("Mode Specific Parameters")]
        public string customGameLobbyMap = "LobbyCustom";   // Lobby map to be reloaded after a CustomGameMode match
        /// <summary>
        /// Team ids returned by GetWinningTeam and compared with each player's TeamId when
        /// progression and loot victory are decided.
        /// </summary>
        public int bossTeam = 2;
        public int vikingsTeam = 1;

        /// <summary>
        /// One row of the life pool table read in _OnMatchInit, pairing a viking slot count with
        /// the life pool size to use for it.
        /// </summary>
        [System.Serializable]
        public struct CustomLifepoolSize
        {
            public int vikingCount;
            public int lifepoolSize;
        }
        /// <summary>
        /// Searched linearly in _OnMatchInit; when several rows share a vikingCount the last one
        /// wins, and when none matches the life pool keeps its previous value.
        /// </summary>
        public List<CustomLifepoolSize> customLifepoolSizes;

        [Header("Endgame")]
        public float endGameDelay = 2f;

        /// <summary>
        /// Length in seconds of the ready countdown started by StartForceVoteTimer during SETUP.
        /// </summary>
        [Header("Online Force Vote")]
        public float readyTime = 30f;
        /// <summary>
        /// Upper bound applied to that countdown once all human players are ready but slots remain
        /// open; a countdown already below it is left alone.
        /// </summary>
        public float readyTimeAfterReady = 10f;
        #endregion

        #region Public Members

        /// <summary>
        /// Keeps StartForceVoteTimer from restarting a countdown that is already running; cleared
        /// by StopForceVoteTimer and by reset.
        /// </summary>
        private bool _forceReadyTimerRunning = false;

        /// <summary>
        /// The life pool is the number of viking respawns left; Respawn and CanRequestRespawn read
        /// the field, and the boss wins only when it is exactly 0.
        /// </summary>
        public int LifePoolCount
        {
            get { return _lifePoolCount; }
            set
            {
                // Clamping keeps the pool non-negative, so a decrement sent from a pool of 0, or
                // the Lifepool command with -3, stores 0.
                _lifePoolCount = Mathf.Max(0, value);
                // Raises the named game event on every set, including when the value does not
                // change, so listeners get the clamped value.
                GameManagers.Events.Trigger(c_lifePoolCount, new IntEventData(_lifePoolCount));
            }
        }

        /// <summary>
        /// The viking credited with killing the boss. _StopMatch broadcasts it, clients resolve it
        /// in _OnModeEvent, _EndGame falls back to the first hero found, and _UpdatePersistentData
        /// compares against it.
        /// </summary>
        public IGameRoomPlayer BossKiller { get; set; }

        /// <summary>
        /// Map ids offered for voting, set from the e_mapOptions event and cleared on reset; a
        /// player's Vote is an index into this array.
        /// </summary>
        public int[] MapOptions { get; private set; }
        /// <summary>
        /// Allocated with four entries in Awake.
        /// </summary>
        public int[] MapModifiers { get; private set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Backing field for LifePoolCount; internal reads use it directly, writes go through the
        /// setter.
        /// </summary>
        private int _lifePoolCount = 0;

        /// <summary>
        /// Character descriptions of vikings who left mid-match, queued so _MatchAutobotsRoutine
        /// can build replacement bots from them, oldest first.
        /// </summary>
        private List<CharacterDescription> _leaverCharacters = new List<CharacterDescription>();

        /// <summary>
        /// Handle of the running autobots coroutine, kept so countdown, end and reset can stop it
        /// before starting another.
        /// </summary>
        private Coroutine _playAutobotsRoutine;
        /// <summary>
        /// Set when loading starts and cleared at END, so a RESET after loading but before the end
        /// screens sends everyone back to the lobby game state.
        /// </summary>
        private bool _loadLobbyOnReset = false;
        /// <summary>
        /// Result of _DecideThirdPersonCompatibility for the current match, read when the camera
        /// rig is chosen.
        /// </summary>
        private bool _thirdPersonCompatible = false;
        /// <summary>
        /// Copied from the boss avatar state in _EndGame before characters are destroyed, so
        /// progression can still read it afterwards.
        /// </summary>
        private bool _isBossUpgraded = false;
        /// <summary>
        /// Set by the master when the boss or the last human viking leaves, causing a RESET at the
        /// next check; cleared by _OnMatchReset.
        /// </summary>
        private bool _invalidMatchState = false;

        /// <summary>
        /// LootPolicy comes from the same GameObject; the dispatcher and listener are added in
        /// Awake, and the listener collects the items the policy dispatches at END for the loot
        /// sequence.
        /// </summary>
        private LootPolicy _lootPolicy;
        private ItemDispatcher _itemDispatcher;
        private ItemDispatchListener _itemDispatchListener;

        #endregion

        #region Events and RPCs

        /// <summary>
        /// Name of the game event raised by the LifePoolCount setter.
        /// </summary>
        public static string c_lifePoolCount = "LifePoolCount";
        /// <summary>
        /// Ids used on the mode event channel; _OnModeEvent switches on them, and e_lifePoolCount
        /// is also answered by GetEventData and rebroadcast on a resync request.
        /// </summary>
        public const int e_lifePoolCount = 1;
        public const int e_matchResult = 2;
        public const int e_mapOptions = 3;
        public const int e_bossKiller = 4;

        #endregion

        #region Unity Methods

        /// <summary>
        /// base.Awake runs first, then the item dispatcher and listener are added and linked, so
        /// loot dispatched at END reaches the listener.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _lootPolicy = GetComponent<LootPolicy>();
            _itemDispatcher = gameObject.AddComponent<ItemDispatcher>();
            _itemDispatchListener = gameObject.AddComponent<ItemDispatchListener>();
            _itemDispatchListener.Attach(_itemDispatcher);
            MapModifiers = new int[4];
        }

        /// <summary>
        /// Builds the state machine and hooks room and event callbacks; a master waiting for a
        /// custom mode does not enter SETUP here.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Register Events
            _manager.OnStateChanged += _OnMatchStateChange;
            // _OnMapSelect is called when a map is chosen, either directly or after voting, and
            // schedules the LOAD state.
            _manager.AddMapSelectCallback(_OnMapSelect);

            // Setup valid match transitions
            _manager.AddValidTransitions(MatchManager.State.RESET, new MatchManager.State[] { 
                MatchManager.State.SETUP });
            _manager.AddValidTransitions(MatchManager.State.SETUP, new MatchManager.State[] { 
                MatchManager.State.RESET, 
                MatchManager.State.VOTE 
            });
            _manager.AddValidTransitions(MatchManager.State.VOTE, new MatchManager.State[] { 
                MatchManager.State.RESET, 
                MatchManager.State.LOAD 
            });
            _manager.AddValidTransitions(MatchManager.State.LOAD, new MatchManager.State[] {
                MatchManager.State.RESET,
                MatchManager.State.INIT 
            });
            _manager.AddValidTransitions(MatchManager.State.INIT, new MatchManager.State[] {
                MatchManager.State.RESET,
                MatchManager.State.COUNTDOWN 
            });
            _manager.AddValidTransitions(MatchManager.State.COUNTDOWN, new MatchManager.State[] {
                MatchManager.State.RESET,
                MatchManager.State.PLAY 
            });
            _manager.AddValidTransitions(MatchManager.State.PLAY, new MatchManager.State[] {
                MatchManager.State.RESET,
                MatchManager.State.END
            });
            _manager.AddValidTransitions(MatchManager.State.END, new MatchManager.State[] { MatchManager.State.RESET });
            _manager.AddValidTransitions(MatchManager.State.DESYNC, new MatchManager.State[] { MatchManager.State.RESET });
            _manager.AddValidTransitions(MatchManager.State.RESYNC_INIT, new MatchManager.State[] { 
                MatchManager.State.COUNTDOWN,
                MatchManager.State.PLAY,
                MatchManager.State.RESET });
            _manager.AddValidTransitions(MatchManager.State.RESYNC_LOAD, new MatchManager.State[] {
                MatchManager.State.RESYNC_INIT,
                MatchManager.State.RESET });

            // During resynchronization, players are able to bounce back to the SETUP state and join while
            // all others are loading the next map.
            _manager.AddValidTransitions(MatchManager.State.SETUP, new MatchManager.State[] {
                MatchManager.State.DESYNC,
                MatchManager.State.RESET});
            _manager.AddValidTransitions(MatchManager.State.DESYNC, new MatchManager.State[] {
                MatchManager.State.RESYNC_LOAD,
                MatchManager.State.RESET 
            });

            // Setup simple round-trip functions
            _manager.AddTransition(MatchManager.State.LOAD, MatchManager.State.INIT);
            _manager.AddTransition(MatchManager.State.INIT, MatchManager.State.COUNTDOWN);
            _manager.AddTransition(MatchManager.State.DESYNC, MatchManager.State.RESYNC_LOAD);

            // The decision for the clients to transition from RESYNC_INIT to PLAY are made locally
            _manager.AddTransition(MatchManager.State.RESYNC_LOAD, MatchManager.State.RESYNC_INIT);

            // Single Machine or multi-player shared screen
            _manager.AddValidJoinableState(MatchManager.State.SETUP, false);
            _manager.AddValidJoinableState(MatchManager.State.RESET, false);
            _manager.AddValidJoinableState(MatchManager.State.VOTE, false);
            // Network, pre-join type states
            _manager.AddValidJoinableState(MatchManager.State.LOAD, true);
            _manager.AddValidJoinableState(MatchManager.State.INIT, true);
            _manager.AddValidJoinableState(MatchManager.State.COUNTDOWN, true);
            _manager.AddValidJoinableState(MatchManager.State.PLAY, true);
            _manager.AddValidJoinableState(MatchManager.State.END, true);

            // Handle forced timer callbacks
            if (_manager.IsMaster())
            {
                // Only the master reacts to countdown ticks, so the zero-tick moves to VOTE, PLAY
                // or a forced map choice happen on the master.
                _manager.Timer.OnSecondsTickCountdown += _OnTimerTick;
            }

            // Set default state, unless we are waiting for a message containing our game data string
            if (!GameManagers.ModeManager.RequestCustomMode || !_manager.IsMaster())
            {
                _manager.SetState(MatchManager.State.SETUP);
            }

            // Setup management delegates
            GameManagers.Characters.RegisterPlayerCharactersSpawnedCallback(_CharactersSpawnedCallback);

            // Register local delegates
            GameManagers.Room.OnPlayerLeave += _OnPlayerLeave;
            GameManagers.Room.OnPlayerJoin += _OnPlayerJoin;
            GameManagers.Room.OnGroupJoin += _OnGroupJoin;
            GameManagers.Room.OnGroupLeave += _OnGroupLeave;
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
            // Registers this instance with the developer console; OnDestroy unregisters it.
            DevConsole.Instance.RegisterProvider(this);

            // Replaces the list made at field initialisation, so no leaver descriptions carry over
            // into a new instance.
            _leaverCharacters = new List<CharacterDescription>();

            // Set the active mode on the multiplayer tracker
            GameManagers.Progression.Multiplayer.SetActiveMode(this);
        }

        /// <summary>
        /// Undoes the registrations made in Start and _OnMatchSetup, and clears this mode from the
        /// multiplayer tracker.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Remove active mode from the multiplayer tracker
            GameManagers.Progression.Multiplayer.SetActiveMode(null);

            DevConsole.Instance.UnregisterProvider(this);
            GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);

            GameManagers.Room.OnPlayerLeave -= _OnPlayerLeave;
            GameManagers.Room.OnPlayerJoin -= _OnPlayerJoin;
            GameManagers.Room.OnGroupJoin -= _OnGroupJoin;
            GameManagers.Room.OnGroupLeave -= _OnGroupLeave;
            // The ready and vote handlers are added in _OnMatchSetup, not in Start, so they are
            // removed here too.
            GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;
            GameManagers.Room.OnPlayerVoteChange -= _OnPlayerVoteChange;
        }

        /// <summary>
        /// Maps the result to a team id: HERO_WIN gives vikingsTeam (1 by default), BOSS_WIN gives
        /// bossTeam (2 by default), and any other result gives 0, which matches no team.
        /// </summary>
        public override int GetWinningTeam()
        {
            switch (_result)
            {
                case MatchResult.HERO_WIN:
                    return vikingsTeam;
                case MatchResult.BOSS_WIN:
                    return bossTeam;
            }

            return 0;
        }

        /// <summary>
        /// Returns null for a null player, otherwise a spawn point for the player's faction that is
        /// marked busy before it is returned.
        /// </summary>
        public override SpawnPoint GetStartSpawnPoint(PlayerEntity player)
        {
            if (player == null) { return null; }

            SpawnPoint point = null;
            PlayerFaction faction = player.character.RoomPlayer.Faction;

            if (faction == PlayerFaction.HERO)
            {
                int playerCount = GameManagers.Room.GetPlayerCount(true);
                int playerIndex = player.character.RoomPlayer.SlotId;
                // A viking takes the first hero spawn point that is not busy, and a random hero
                // point only when all are busy; because the chosen point is marked busy, the next
                // viking gets a different one.
                point = GetSpawnPoints(PlayerFaction.HERO, true).Find(s => !s.Busy) ?? GetRandomSpawnPoint(PlayerFaction.HERO, true);
            }
            else
            {
                // For the moment we'll make boss go to a random spawnpoint in his faction and later 
                // have him choose his own spawn point through a different call.
                point = GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
            }

            if (point)
            {
                point.MarkBusy();
            }

            return point;
        }

        /// <summary>
        /// Used for respawns. The boss goes through GetStartSpawnPoint again, and other non-hero
        /// factions use the base rule.
        /// </summary>
        public override SpawnPoint GetSpawnPoint(PlayerEntity player)
        {
            switch(player.character.RoomPlayer.Faction)
            {
                case PlayerFaction.BOSS:
                    return GetStartSpawnPoint(player);
                case PlayerFaction.HERO:
                    if (BossAvatar.instance)
                    {
                        // While a boss avatar exists, a respawning viking's point is chosen
                        // relative to the boss position with the bounds 25 and float.MaxValue;
                        // without a boss a random hero point is used.
                        return GetSpawnPoint(PlayerFaction.HERO, BossAvatar.instance.transform.position, 25f, float.MaxValue);
                    }
                    else
                    {
                        return GetRandomSpawnPoint(PlayerFaction.HERO, true);
                    }
                default:
                    return base.GetSpawnPoint(player);
            }
        }

        public bool IsUsingThirdPersonView()
        {
            return _thirdPersonCompatible;
        }

        /// <summary>
        /// Third person is allowed only if the setting is on and exactly one local human plays, and
        /// that player is not the boss.
        /// </summary>
        private void _DecideThirdPersonCompatibility()
        {
            if(GameManagers.Platform.GameSettings.preferThirdPersonSinglePlayer.Value)
            {
                int localPlayers = 0;
                // The predicate returns false for every player, so it is used only to count.
                GameManagers.Room.FindPlayer(p => {
                    if (p.IsHuman() && GameManagers.Room.IsLocal(p))
                    {
                        localPlayers++;
                        if (p.Faction == PlayerFaction.BOSS)
                        {
                            // A local boss forces the count to at least 2, so the result cannot be
                            // 1. One local viking gives 1 and true; two local vikings, or any
                            // local boss, give false.
                            localPlayers = 2;
                        }
                    }
                    return false;
                });
                _thirdPersonCompatible = 1 == localPlayers;
            }
            else
            {
                _thirdPersonCompatible = false;
            }
        }

        /// <summary>
        /// Null state, the boss, a living viking, or an empty life pool all give false; only a dead
        /// viking with at least one life left may request a respawn.
        /// </summary>
        public override bool CanRequestRespawn(AvatarState playerState)
        {
            if (playerState == null) { return false; }

            switch (playerState.player.character.RoomPlayer.Faction)
            {
                case PlayerFaction.BOSS:
                    return false;
                default:
                    if (playerState.CurrentState == AvatarState.State.Dead && _lifePoolCount > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// A boss death ends the match as a viking win at once; a viking death only checks whether
        /// the boss has now won.
        /// </summary>
        public override void PlayerKilled(AvatarState playerState)
        {
            base.PlayerKilled(playerState);

            switch (playerState.player.character.RoomPlayer.Faction)
            {
                case PlayerFaction.BOSS:
                    _StopMatch(MatchResult.HERO_WIN);
                    break;
                case PlayerFaction.HERO:
                    _CheckVikingEndGameCondition(playerState);
                    break;
            }
        }

        /// <summary>
        /// Boss players and living players are refused. force skips the life pool check and the
        /// decrement, so a forced respawn costs no life.
        /// </summary>
        public override bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1f)
        {
            switch (playerState.player.character.RoomPlayer.Faction)
            {
                case PlayerFaction.BOSS:
                    return false;
                default:
                    if (playerState.CurrentState != AvatarState.State.Dead)
                    {
                        // Invalid State, return
                        return false;
                    }
                    else
                    {
                        // Check for lifepool value > 0
                        if (force == false)
                        {
                            // With a pool of 0 an unforced respawn is refused, and no decrement is
                            // sent.
                            if (_lifePoolCount <= 0) { return false; }

                            // Lifepool limit reached, decrease lifepool
                            _modeEventsChannel.TriggerEvent(e_lifePoolCount, new IntEventData(_lifePoolCount - 1));
                        }

                        // Respawn Player
                        playerState.Respawn(hpRatio);

                        // Give some time to the player to move around victim state
                        playerState.SetInvulnerabilityForTime(Parameters.heroRespawnInvincibilityTime);

                        // Respawned
                        return true;
                    }
            }
        }
        
        /// <summary>
        /// While a custom mode is requested the match returns to customGameLobbyMap; otherwise the
        /// base lobby map is used.
        /// </summary>
        public override string LobbyMap
        {
            get
            {
                if (GameManagers.ModeManager.RequestCustomMode)
                {
                    return customGameLobbyMap;
                }
                else
                {
                    return base.LobbyMap;
                }
            }
        }
        /// <summary>
        /// Holds the boss upgrade state captured in _EndGame; it is false from INIT until then.
        /// </summary>
        public bool UpgradedBoss
        {
            get { return _isBossUpgraded; }
        }
        public override void PauseMatch()
        {
            SimpleMenu<MatchPauseMenu>.Show(null);
        }

        #endregion

        #region Match Flow 

        /// <summary>
        /// Dispatches each MatchManager state to its handler. The resync states reuse the load and
        /// init handlers, and RESYNC_INIT also stops any camera cutscene found in the scene so a
        /// resynced player is not held in it.
        /// </summary>
        private void _OnMatchStateChange(MatchManager.State state)
        {
            switch (state)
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
                    GameCameraCutscene cutscene = FindObjectOfType<GameCameraCutscene>();
                    if (cutscene)
                    {
                        cutscene.Stop();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on every client. The handler is removed before it is added so that entering SETUP
        /// again after each reset does not subscribe it twice.
        /// </summary>
        protected void _OnMatchSetup()
        {
            // Register local callbacks
            GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;
            GameManagers.Room.OnPlayerReadyChange += _OnPlayerReadyChange;


            // Vote handling and the online ready timer are master-only.
            if (!GameManagers.Match.IsMaster()) { return; }

            GameManagers.Room.OnPlayerVoteChange += _OnPlayerVoteChange;

            // Handle online match timer setups
            if (GameManagers.ModeManager.IsOnlineMode())
            {
                bool humanPlayersFound = GameManagers.Room.FindPlayer(p => { return !p.IsBot(); }) != null;
                bool multipleLocalGroupsPresent = GameManagers.Room.GetGroupCount() > 1;
                bool hasBoth = _AreFactionsPresent(true);

                // The ready countdown starts only in online mode with at least one human, more
                // than one group, and both factions present, bots included.
                if (humanPlayersFound && multipleLocalGroupsPresent && hasBoth)
                {
                    StartForceVoteTimer();
                }
            }

        }

        /// <summary>
        /// On the master, requests RESET when a boss or last-viking leave has made the match
        /// invalid, then starts the map-voting coroutine.
        /// </summary>
        protected void _OnMatchVote()
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            // Invalid state. Restart state machine.
            if (_invalidMatchState)
            {
                _manager.SetState(MatchManager.State.RESET);
            }

            StartCoroutine(_StartMapVoting());
        }

        /// <summary>
        /// The index is not used; after voteResultsTimer seconds the master moves to LOAD.
        /// </summary>
        protected void _OnMapSelect(int index)
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            StartCoroutine(_LoadMatch());
        }

        protected void _OnMatchLoad()
        {
            // From here until END, a RESET returns everyone to the lobby game state.
            _loadLobbyOnReset = true;

            // Show loading screen
            FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null,
                delegate ()
                {
                    // Load match assets call
                    assets.Load(_MatchAssetsLoaded, typeof(MatchAssets));
                });
        }

        /// <summary>
        /// Master-only. Restarts the autobots routine and runs the countdown whose zero tick, in
        /// _OnTimerTick, moves to PLAY.
        /// </summary>
        protected void _OnMatchCountdown()
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            // Restart the autobots routine
            if(_playAutobotsRoutine != null)
            {
                // Stopping the previous routine first keeps only one bot-filling loop alive per
                // match.
                StopCoroutine(_playAutobotsRoutine);
            }
            _playAutobotsRoutine = StartCoroutine(_MatchAutobotsRoutine());

            // Invalid state. Restart state machine.
            if (_invalidMatchState)
            {
                _manager.SetState(MatchManager.State.RESET);
            }

            // Wait for countdown timer
            _manager.Timer.RunCountdown(Parameters.countdownTimer);
        }

        /// <summary>
        /// Runs on all clients and on resync. The master checks validity and clears the countdown
        /// and database state, then every client resets the per-match values and builds the camera,
        /// HUD, effects and life pool before spawning characters.
        /// </summary>
        protected void _OnMatchInit()
        {
            if (_manager.IsMaster())
            {
                // Invalid state. Restart state machine.
                if (_invalidMatchState)
                {
                    _manager.SetState(MatchManager.State.RESET);
                }

                // Stop room timer for next match state
                GameManagers.Match.Timer.StopCountdown();
                DatabaseManager.Instance.Clear();
            }

            // Initialise Variables
            _result = MatchResult.NONE;
            BossKiller = null;
            _isBossUpgraded = false;

            // Clear dispatcher cache for next match
            _itemDispatchListener.Clear();

            // Determine whether camera can be third person
            _DecideThirdPersonCompatibility();

            MatchAssets mAssets = assets.Get<MatchAssets>();


            // Each asset is used only when present, so a missing rig, HUD, effects manager or
            // mixer snapshot is skipped without error.
            if (mAssets)
            {
                // Instantiate Camera
                if (IsUsingThirdPersonView())
                {
                    if (mAssets.alternateCameraRig && mAssets.alternateCameraRig.@object)
                    {
                        Instantiate(mAssets.alternateCameraRig.@object);
                    }
                }
                else
                {
                    if (mAssets.cameraRig && mAssets.cameraRig.@object)
                    {
                        Instantiate(mAssets.cameraRig.@object);
                    }
                }

                // Instantiate HUD
                if (mAssets.hudManager)
                {
                    Instantiate(mAssets.hudManager);
                }

                // Instantiate FX Manager
                if (mAssets.fxManager)
                {
                    Instantiate(mAssets.fxManager);
                }

                // Transition To Normal Mix Status
                if (mAssets.mixerSnapshot)
                {
                    mAssets.mixerSnapshot.TransitionTo(1f);
                }

                // Register Resources
                mAssets.manifests.RegisterAll();
                if (MapManager && MapManager.Assets)
                {
                    MapManager.Assets.manifests.Register<FxManifest>();
                }
            }

            // Find Lifepool size by viking count
            if (GameManagers.ModeManager.RequestCustomMode == false)
            {
                // Counts unblocked hero slots, filled or not; for example 3 such slots and a row
                // with vikingCount 3 and lifepoolSize 5 give a life pool of 5.
                int vikingCount = GameManagers.Room.GetSlotsCount(s => {
                    return !s.blockedSlot && s.Faction == PlayerFaction.HERO;
                });
                for (int i = 0; i < customLifepoolSizes.Count; i++)
                {
                    if (customLifepoolSizes[i].vikingCount == vikingCount)
                    {
                        LifePoolCount = customLifepoolSizes[i].lifepoolSize;
                    }
                }
            }
            else
            {
                // A custom mode uses the single heroLifePoolCount from Parameters instead of the
                // table.
                LifePoolCount = Parameters.heroLifePoolCount;
            }

            GameManagers.Actors.SetupSceneActors();
 
            // When spawning finishes, _CharactersSpawnedCallback advances the state if the match
            // is still before PLAY.
            GameManagers.Characters.SpawnCharacters();
        }

        /// <summary>
        /// Starts the multiplayer tracker's match when play begins.
        /// </summary>
        protected void _OnMatchPlay()
        {
            // Notify the multiplayer tracker
            GameManagers.Progression.Multiplayer.StartMatch();
        }

        /// <summary>
        /// Notifies the tracker, dispatches loot outside custom modes, and on the master stops bots
        /// and the stopwatch and clears ready flags, before the end-game coroutine runs.
        /// </summary>
        protected void _OnMatchEnd()
        {
            // Notify the multiplayer tracker
            GameManagers.Progression.Multiplayer.EndMatch();

            // Dispatch loot
            if (!GameManagers.ModeManager.RequestCustomMode)
            {
                // The listener attached in Awake collects what the policy dispatches;
                // _LootSequence later shows those items.
                _lootPolicy.Run(_itemDispatcher);
            }

            if (GameManagers.Match.IsMaster())
            {
                // Stop the autobots routine
                if (_playAutobotsRoutine != null)
                {
                    StopCoroutine(_playAutobotsRoutine);
                }

                GameManagers.Match.Timer.PauseStopwatch();
                for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
                {
                    GameManagers.Room.SetPlayerReady(GameManagers.Room.GetPlayer(i), false);
                }
            }

            // Cleared so a RESET during the end screens does not activate the lobby from
            // _OnMatchReset; _OnCinematicEnded activates it instead.
            _loadLobbyOnReset = false;
            StartCoroutine(_EndGame());
        }

        /// <summary>
        /// Only local human players are updated, and only when their character and its avatar card
        /// exist; bots and remote players return at once.
        /// </summary>
        private void _UpdatePersistentData(IGameRoomPlayer player)
        {
            // Filter Out Non Local Players
            if (!player.IsHuman() || !GameManagers.Room.IsLocal(player))
            {
                return;
            }

            // Find character prefab
            IPlayerCharacter character = GameManagers.Characters.GetPlayerCharacter(player);
            if (character == null) { return; }

            // Find actual inventory item from DB
            ItemAvatarCard avatarCard = GameManagers.Inventory.GetUserItems(player).GetItem(
                GameManagers.Inventory.Database.GetItemInfo(character.Parameters.itemInfoId)) as ItemAvatarCard;

            if (avatarCard == null) { return; }

            // Update "Global" Persistent values
            List<string> dirty = new List<string>();

            // "mBvV" rises by 1 for every finished match, while "wBvV" rises by 1 only when the
            // player's team id equals the winning team.
            avatarCard.IncreasePersistentValue("mBvV", 1);
            bool wonMatch = GetWinningTeam() == player.TeamId;
            avatarCard.IncreasePersistentValue("wBvV", wonMatch ? 1 : 0);
            if (wonMatch)
            {
                // Only checking important victory values!
                dirty.Add("wBvV");
                // A progression update event is raised only on a win, listing "wBvV" as changed.
                GameManagers.Events.Trigger("ChrProgUpd", Events.ItemDataUpdateEvent.Create(player, avatarCard, dirty));
            }

            // Update Character Specific Values
            switch (player.Faction)
            {
                case PlayerFaction.BOSS:
                    if (wonMatch)
                    {
                        // A winning boss gains 1 in "stageBvV" only if it was not upgraded; an
                        // upgraded boss adds 0.
                        avatarCard.IncreasePersistentValue("stageBvV", UpgradedBoss ? 0 : 1);
                    }
                    break;
                case PlayerFaction.HERO:
                    // Compares references; a viking who killed the boss gains 1 in "slayerBvV",
                    // and the change is announced right away.
                    bool wasKiller = BossKiller == player;
                    avatarCard.IncreasePersistentValue("slayerBvV", wasKiller ? 1 : 0);
                    // Log achievements immediately
                    if (wasKiller)
                    {
                        dirty.Clear();
                        dirty.Add("slayerBvV");
                        GameManagers.Events.Trigger("ChrProgUpd", Events.ItemDataUpdateEvent.Create(player, avatarCard, dirty));
                    }
                    // One counter per gadget id from 1 to 6, counted once per match played; any
                    // other id adds nothing.
                    switch (character.Description.gadgetId)
                    {
                        case 1: // Shield
                            avatarCard.IncreasePersistentValue("shieldBvV", 1);
                            break;
                        case 2: // Blow
                            avatarCard.IncreasePersistentValue("blowBvV", 1);
                            break;
                        case 3: // Heal
                            avatarCard.IncreasePersistentValue("healBvV", 1);
                            break;
                        case 4: // Rope
                            avatarCard.IncreasePersistentValue("ropeBvV", 1);
                            break;
                        case 5: // Poison
                            avatarCard.IncreasePersistentValue("poisonBvV", 1);
                            break;
                        case 6: // Berserk
                            avatarCard.IncreasePersistentValue("berserkBvV", 1);
                            break;
                    }
                    break;
            }

            // Save Changes
            avatarCard.SavePersistentValue();
        }

        /// <summary>
        /// Spawning completes in one of the pre-play states, and the match then moves to the next
        /// one; spawning during PLAY, END or other states does not change the state.
        /// </summary>
        protected void _CharactersSpawnedCallback()
        {
            if(GameManagers.Match.GetState() == MatchManager.State.VOTE 
                || GameManagers.Match.GetState() == MatchManager.State.LOAD 
                || GameManagers.Match.GetState() == MatchManager.State.INIT 
                || GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
            {
                GameManagers.Match.NextState();
            }
        }

        /// <summary>
        /// Runs on every client. It clears per-match lists and flags, and on the master it also
        /// clears ready flags, votes and timers. Match entities are then destroyed, the lobby is
        /// activated if loading had started, and the state returns to SETUP.
        /// </summary>
        protected void _OnMatchReset()
        {
            _leaverCharacters.Clear();
            _invalidMatchState = false;

            if (_spawnPoints != null)
            {
                _spawnPoints.Clear();
            }

            // Reset map options list
            MapOptions = null;

            if (GameManagers.Match.IsMaster())
            {
                // Stop the autobots routine
                if(_playAutobotsRoutine != null)
                {
                    StopCoroutine(_playAutobotsRoutine);
                }

                Debug.LogWarning("[MatchMode] Resetting match mode!");

                // Unregister and reset
                GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;
                GameManagers.Room.OnPlayerVoteChange -= _OnPlayerVoteChange;
                for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
                {
                    GameManagers.Room.SetPlayerReady(GameManagers.Room.GetPlayer(i), false);
                    // A vote of -1 is outside every option index, so _CheckSelectMap ignores it.
                    GameManagers.Room.SetPlayerVote(GameManagers.Room.GetPlayer(i), -1);
                }

                // Stop external timers
                GameManagers.Match.Timer.StopCountdown();
                GameManagers.Match.Timer.PauseStopwatch();
                GameManagers.Match.Timer.ResetStopwatch();
                // Cleared with the countdown it tracks, so the next SETUP can start a fresh ready
                // timer.
                _forceReadyTimerRunning = false;
            }

            // Destroy Actors, Remaining Characters and bots etc..
            ClearMatchEntities();

            // Load lobby screen, but make sure to call Resyncs on disconnect
            if(_loadLobbyOnReset)
            {
                GameState<GameStateLobby>.Activate();
            }

            // Reset match state machine
            _manager.SetState(MatchManager.State.SETUP);
        }

        /// <summary>
        /// Only a tick of exactly 0 acts; what it does depends on the state the countdown was run
        /// for.
        /// </summary>
        private void _OnTimerTick(float time)
        {
            if(time == 0f)
            {
                switch (_manager.GetState())
                {
                    case MatchManager.State.SETUP:
                        // When the ready countdown expires, VOTE is entered only if both factions
                        // are present, bots included; otherwise the timer just stops.
                        StopForceVoteTimer(_AreFactionsPresent(true));

                        break;
                    case MatchManager.State.COUNTDOWN:
                        _manager.SetState(MatchManager.State.PLAY);
                        if (_manager.IsMaster())
                        {
                            // The stopwatch that times play starts only on the master, when the
                            // countdown ends.
                            GameManagers.Match.Timer.StartStopwatch();
                        }

                        break;
                    case MatchManager.State.VOTE:
                        // The vote countdown ran out, so a map is forced from whatever votes
                        // exist.
                        _CheckSelectMap(true);

                        break;
                }
            }
        }

        #endregion

        #region Map Voting Methods

        /// <summary>
        /// Waits one frame first. A single map is selected at once with no vote. With more maps,
        /// the options are broadcast after voteStartTimer seconds and a voteTimer countdown is run,
        /// whose zero tick forces the choice.
        /// </summary>
        private IEnumerator _StartMapVoting()
        {
            yield return null;

            // Build next map values array
            int[] mapData = GameManagers.Match.GetNextMapsList();

            //Check if map voting is needed
            if (mapData.Length < 2)
            {
                // No need to vote if there is no other map!!
                _manager.SelectMap(mapData[0]);
                yield break;
            }
            else
            {
                // Create map event data
                IntArrayEventData _mapData = new IntArrayEventData(mapData.Length);
                for (int i = 0; i < mapData.Length; i++)
                {
                    _mapData.values[i] = mapData[i];
                }

                // Wait
                yield return new WaitForSeconds(Parameters.voteStartTimer);

                // Trigger send map select
                _modeEventsChannel.TriggerEvent(e_mapOptions, _mapData);
            }

            // Run CountDown for end of voting
            _manager.Timer.RunCountdown(Parameters.voteTimer);
        }

        /// <summary>
        /// Counts human votes into four slots and, when forced, picks at random among the
        /// most-voted options that exist in MapOptions.
        /// </summary>
        private void _CheckSelectMap(bool forceSelect = false)
        {
            // Slots start at -1, so an option with no votes holds -1 and one with a single vote
            // holds 0; all start equal, so the ranking is the same as counting from zero.
            List<int> _votes = new List<int>(4)
            {
                -1,
                -1,
                -1,
                -1
            };
            int _totalVotes = 0;
            for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
            {
                IGameRoomPlayer player = GameManagers.Room.GetPlayer(i);
                if (!player.IsBot())
                {
                    int id = player.Vote;
                    // Votes outside 0 to 3, such as the -1 set on reset, are not counted, and bots
                    // never vote here.
                    if (id >= 0 && id < _votes.Count)
                    {
                        _votes[id]++;
                        _totalVotes++;
                    }
                }
            }

            if (forceSelect)
            {
                // Starting below -1 lets any slot become the maximum. Two votes for option 1 and
                // one for option 0 give slots 0, 1, -1, -1, so option 1 is picked.
                int _max = -2;
                List<int> _selected = new List<int>();
                for (int i = 0; i < _votes.Count; i++)
                {
                    if (_votes[i] >= _max)
                    {
                        _max = _votes[i];
                    }
                }
                for (int i = 0; i < _votes.Count; i++)
                {
                    // Options beyond MapOptions.Length are excluded, so with three offered maps
                    // and no votes the pick is random among indices 0 to 2.
                    if (_votes[i] == _max && i < MapOptions.Length)
                    {
                        _selected.Add(i);
                    }
                }

                int _rand = UnityEngine.Random.Range(0, _selected.Count);
                _manager.SelectMap(MapOptions[_selected[_rand]]);
            }
        }

        private IEnumerator _LoadMatch()
        {
            yield return new WaitForSeconds(Parameters.voteResultsTimer);

            _manager.SetState(MatchManager.State.LOAD);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Acts only when a player becomes ready. On the master in SETUP it either moves to VOTE or
        /// shortens the countdown; in DESYNC it moves a local ready group on to resync.
        /// </summary>
        private void _OnPlayerReadyChange(IGameRoomPlayer p)
        {
            if (!p.IsReady) { return; }

            MatchManager.State state = _manager.GetState();

            if (_manager.IsMaster() && state == MatchManager.State.SETUP && _ArePlayersReady())
            {
                // All targets EXCEPT bots are READY!
                int unassignedPlayers = GameManagers.Room.GetUnassignedPlayersCount();
                // With no unassigned players nobody else can join, so the countdown is skipped and
                // VOTE starts.
                if (unassignedPlayers == 0)
                {
                    // If we don't have any available spots, move on to next state instead of counting down
                    StopForceVoteTimer(true);
                    return;
                }
                else
                {
                    // If there are spots remaining, signal that respawn players won't be added to mode until match ends.
                    GameManagers.Match.Timer.SendTimeWarning(GameTimer.Warning.ALL_READY);
                    // For example, 22 seconds left with readyTimeAfterReady at 10 becomes 10; 6
                    // seconds left stays 6.
                    if (GameManagers.Match.Timer.GetCountdownTime() > readyTimeAfterReady)
                    {
                        GameManagers.Match.Timer.SetCountdownTime(readyTimeAfterReady);
                    }
                }
            }
            else if (state == MatchManager.State.DESYNC && _manager.GetStateServer() != MatchManager.State.END)
            {
                // Check if we are all synced up and ready to go to resync
                if (GameManagers.Room.IsGroupReady(p.GroupId) && GameManagers.Room.IsLocal(p))
                {
                    // Advances this client out of DESYNC once its whole group is ready.
                    _manager.NextState();
                }
            }
        }

        private void _OnPlayerVoteChange(IGameRoomPlayer p)
        {
            
        }

        /// <summary>
        /// Master-only. A non-leader group joining during SETUP stops the ready timer without
        /// forcing VOTE. Any group joining during VOTE warns players and resets the match.
        /// </summary>
        private void _OnGroupJoin(string moniker, int size, int groupId)
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            if (GameManagers.Match.GetState() == MatchManager.State.SETUP)
            {
                // Skip on the leader' group
                if (groupId == 0) { return; }
                else
                {
                    // If there is a new local group in server and set up state, it's time to stop timer 
                    // and re-evaluate ready states
                    StopForceVoteTimer(false);
                    return;
                }
            }
            else if (GameManagers.Match.GetState() == MatchManager.State.VOTE)
            {
                // Time to reset the match state machine and wait for room to be ready again
                GameManagers.Match.Timer.SendTimeWarning(GameTimer.Warning.NEW_PLAYER);
                GameManagers.Match.SetState(MatchManager.State.RESET);
            }
        }

        /// <summary>
        /// Not limited to the master here, though StopForceVoteTimer returns early on other
        /// clients.
        /// </summary>
        private void _OnGroupLeave(string moniker, int size, int groupId)
        {
            // Remaining target players are all ready, stop timer and skip ahead to vote 
            int unassignedPlayers = GameManagers.Room.GetUnassignedPlayersCount();
            if (GameManagers.Room.AreHumanPlayersReady() && unassignedPlayers == 0)
            {
                if (_manager.GetState() == MatchManager.State.SETUP)
                {
                    // Remaining humans are all ready and no slots are open, so VOTE is forced if
                    // still in SETUP.
                    StopForceVoteTimer(true);
                }
            }
            else
            {
                // Check to see if a local multiplayer game is still going on (no online players)
                // If not, stop the vote timer
                int groupCount = GameManagers.Room.FindPlayers(p => { return !p.IsBot(); } ).Count;
                if(groupCount <= 1 || GameManagers.Room.GetGroupCount() <= 1)
                {
                    StopForceVoteTimer(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Master-only and ignores bots. A human joining an online SETUP starts the ready timer
        /// under the same conditions as _OnMatchSetup; a timer already running is left as it is.
        /// </summary>
        private void _OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
        {
            if (!GameManagers.Match.IsMaster()) { return; }
            if (player != null && player.IsBot()) { return; }

            if (_manager.GetState() == MatchManager.State.SETUP && GameManagers.ModeManager.IsOnlineMode())
            {
                bool humanPlayersFound = GameManagers.Room.FindPlayer(p => { return !p.IsBot(); }) != null;
                bool multipleLocalGroupsPresent = GameManagers.Room.GetGroupCount() > 1;
                bool hasBoth = _AreFactionsPresent(true);

                if (humanPlayersFound && multipleLocalGroupsPresent && hasBoth)
                {
                    StartForceVoteTimer();
                }
            }
        }

        /// <summary>
        /// Master-only and ignores bots. Leaving between VOTE and PLAY can invalidate the match,
        /// end it, or queue the leaver's character for a bot; leaving in SETUP can stop the ready
        /// timer.
        /// </summary>
        private void _OnPlayerLeave(IGameRoomPlayer player)
        {
            if (!GameManagers.Match.IsMaster()) { return; }
            if (player.IsBot()) { return; }

            MatchManager.State state = _manager.GetState();

            if (state == MatchManager.State.LOAD
                || state == MatchManager.State.INIT
                || state == MatchManager.State.VOTE
                || state == MatchManager.State.COUNTDOWN
                || state == MatchManager.State.PLAY)
            {
                if (player.Faction == PlayerFaction.BOSS)
                {
                    // A match cannot go on without its boss, so it is flagged invalid.
                    _invalidMatchState = true;
                }
                else
                {
                    // Check if the player is the last viking
                    if(GameManagers.Room.FindPlayers(p => p.Faction == PlayerFaction.HERO).Count == 1 && !Parameters.AutobotsEnabled())
                    {
                        _invalidMatchState = true;
                    }

                    // Check the end game condition
                    if (state == MatchManager.State.PLAY)
                    {
                        AvatarState viking = null;
                        // Finds the leaver's avatar so the end check can ignore it; if none is
                        // found null is passed, and then every hero must be not alive for the boss
                        // to win.
                        var playerEntity = PlayerEntity.allHeroPlayers.Find(p => p.Initialised && p.AvatarState.player.character.RoomPlayer == player);
                        if (playerEntity != null)
                        {
                            viking = playerEntity.AvatarState;
                        }
                        _CheckVikingEndGameCondition(viking);
                    }

                    // Keep this character on the side as the next generated AI would be built based
                    // on the previous player's character description.
                    IPlayerCharacter character = GameManagers.Characters.GetPlayerCharacter(player);
                    if (character != null)
                    {
                        // Queued for _MatchAutobotsRoutine, which builds the next hero bot from
                        // this description.
                        _leaverCharacters.Add(character.Description);
                    }
                }

                // If invalid state during a running match, restart! 
                if (state != MatchManager.State.LOAD && _invalidMatchState)
                {
                    _manager.SetState(MatchManager.State.RESET);
                }
            }

            if (state == MatchManager.State.SETUP)
            {
                int groupCount = GameManagers.Room.FindPlayers(p => { return !p.IsBot(); }).Count;
                // During SETUP the ready timer stops without forcing VOTE when one human or fewer
                // remain, only one group is left, or a faction is missing.
                if (groupCount <= 1 || GameManagers.Room.GetGroupCount() <= 1 || !_AreFactionsPresent(true))
                {
                    StopForceVoteTimer(false);
                    return;
                }
            }
        }

        #endregion

        #region Autobot Methods

        /// <summary>
        /// While autobots are enabled, checks once per real-time second for empty, unblocked hero
        /// slots and adds one hero bot per pass, reusing a leaver's character first. Real-time
        /// waits keep working if the time scale changes.
        /// </summary>
        private IEnumerator _MatchAutobotsRoutine()
        {
            while(Parameters.AutobotsEnabled())
            {
                if (GameManagers.Match == null) { yield break; }

                // If there are target players in the game still not in the match, create a simple character, 
                // add it and build its attributes iteratively
                if(GameManagers.Room.GetSlotsCount(s => (s.player == null && !s.blockedSlot && s.Faction == PlayerFaction.HERO)) > 0)
                {
                    yield return new WaitForSecondsRealtime(2f);
                    if (GameManagers.Room == null) { yield break; }

                    if (_leaverCharacters.Count > 0)
                    {
                        // Takes the oldest queued leaver description and removes it after use, so
                        // each leaver is replaced at most once.
                        GameManagers.Room.AddBotPlayer(new PlayableCharacterDescription()
                        {
                            characterDescription = _leaverCharacters[0],
                            prettyName = "",
                            faction = PlayerFaction.HERO
                            },
                            Parameters.heroAiLevel, true);
                        _leaverCharacters.Remove(_leaverCharacters[0]);
                    }
                    else
                    {
                        GameManagers.Room.AddBotPlayer(PlayerFaction.HERO, Parameters.heroAiLevel, true);
                    }

                    yield return new WaitForSecondsRealtime(2f);
                    // Waits another two real-time seconds after adding the bot before calling
                    // IntegrateGroup with -1.
                    GameManagers.Room.IntegrateGroup(-1);
                }

                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private IEnumerator _BossWinCheckRoutine()
        {
            yield return null;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Answers a "ResReq" event by sending the current life pool again, so desynced clients get
        /// the right count.
        /// </summary>
        private void _OnResyncReq(IEventData eventData)
        {
            // Send custom lifepool event for desynced users
            _modeEventsChannel.TriggerEvent(e_lifePoolCount, new IntEventData(_lifePoolCount));
        }

        /// <summary>
        /// Callback from assets.Load in _OnMatchLoad; activates the match game state once match
        /// assets are loaded.
        /// </summary>
        void _MatchAssetsLoaded(Object matchAssets)
        {
            GameState<GameStateMatch>.Activate();
        }

        /// <summary>
        /// True only when all humans are ready and both factions are present, bots counted.
        /// </summary>
        private bool _ArePlayersReady()
        {
            // If any of the players in the match are not ready, return
            if (!GameManagers.Room.AreHumanPlayersReady()) { return false; }

            // If we don't have both factions in the mode, return
            if (!_AreFactionsPresent(true)) { return false; }

            // After checking ready status we assume that all targets are present and ready
            return true;
        }

        /// <summary>
        /// True when at least one boss-faction player and at least one hero player exist. With
        /// includeBots false only humans count; with true bots count as well.
        /// </summary>
        private bool _AreFactionsPresent(bool includeBots = false)
        {
            // If we don't have both factions in the mode, return
            if (GameManagers.Room.FindPlayer(p => (!includeBots ? !p.IsBot() : true) && p.Faction == PlayerFaction.BOSS) != null && 
                GameManagers.Room.FindPlayer(p => (!includeBots ? !p.IsBot() : true) && p.Faction == PlayerFaction.HERO) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first call before END acts, so a second death or leave cannot overwrite the
        /// result. It stops the countdown, broadcasts the result and boss killer, records the
        /// customization of every spawned player, and enters END.
        /// </summary>
        private void _StopMatch(MatchResult result)
        {
            if (_manager.GetState() != MatchManager.State.END)
            {
                // Fix match timer value to now!
                _manager.Timer.StopCountdown();

                _result = result;
                _modeEventsChannel.TriggerEvent(BossVsVikingsMode.e_matchResult, new IntEventData((int)_result));

                // Save boss killer infos
                if(BossKiller != null)
                {
                    IntArrayEventData eventData = new IntArrayEventData(2);
                    // The killer is identified by group id and local id, and _OnModeEvent resolves
                    // the same pair on clients.
                    eventData.Set(BossKiller.GroupId, BossKiller.Description.localId);
                    _modeEventsChannel.TriggerEvent(BossVsVikingsMode.e_bossKiller, eventData);
                }

                // Build match flow setting customization wrapper
                CustomizationJsonWrap customization = new CustomizationJsonWrap();
                // Find all players inside the match
                for(int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
                {
                    IPlayerCharacter target = GameManagers.Characters.GetPlayerCharacter(GameManagers.Room.GetPlayer(i));
                    if(target != null)
                    {
                        customization.AddPlayer(target);
                    }
                }
                // Add customization as a custom config to be sent in the post match JSON data
                DatabaseManager.Instance.AddCustomizationConfig(customization.ToJson());

                // Change state
                _manager.SetState(MatchManager.State.END);
            }
        }

        /// <summary>
        /// Master-only and idempotent; a second call while the countdown runs does nothing.
        /// </summary>
        public void StartForceVoteTimer()
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            if (_forceReadyTimerRunning) { return; }
            GameManagers.Match.Timer.RunCountdown(readyTime);
            _forceReadyTimerRunning = true;
        }

        /// <summary>
        /// Master-only. Always stops the countdown; forceReady true also moves to VOTE, while false
        /// just waits for the next trigger.
        /// </summary>
        public void StopForceVoteTimer(bool forceReady)
        {
            if (!GameManagers.Match.IsMaster()) { return; }

            _forceReadyTimerRunning = false;
            GameManagers.Match.Timer.StopCountdown();

            if (forceReady)
            {
                _manager.SetState(MatchManager.State.VOTE);
            }
        }

        /// <summary>
        /// Runs at END on every client. It settles the boss killer and upgrade state, waits
        /// endGameDelay seconds, saves progression, destroys characters and actors, and starts the
        /// cinematic.
        /// </summary>
        private IEnumerator _EndGame()
        {
            // If boss killer was not set up before, do it now. A viking was surely killed and it should
            // last until the match end.
            if (BossKiller == null)
            {
                // Falls back to the first hero the room search returns, so _UpdatePersistentData
                // can still credit a slayer.
                BossKiller = GameManagers.Room.FindPlayer(p => p.Faction == PlayerFaction.HERO);
            }

            // Read before the delay and before DestroyCharacters, while the boss avatar state
            // still exists.
            _isBossUpgraded = (PlayerEntity.bossPlayer.AvatarState as BossAvatarState).Upgraded;
            
            yield return new WaitForSeconds(endGameDelay);

            // Save Player Progression
            for (int i = GameManagers.Room.GetPlayerCount(true) - 1; i >= 0; i--)
            {
                _UpdatePersistentData(GameManagers.Room.GetPlayer(i));
            }

            // Clean up match entities
            GameManagers.Characters.DestroyCharacters();
            GameManagers.Actors.DestroyAll();

            // Cinematic please
            _ShowCinematic();
        }

        /// <summary>
        /// Plays the hero or boss victory cinematic and chains _OnCinematicEnded through
        /// OnFinished. A missing cinematic only logs an error, and no callback follows.
        /// </summary>
        void _ShowCinematic()
        {
            MatchAssets mAssets = assets.Get<MatchAssets>();
            switch (_result)
            {
                case MatchResult.HERO_WIN:
                    if (mAssets.heroCinematic && mAssets.heroCinematic.@object)
                    {
                        EndGameCutscene cutscenePlayer = Instantiate(mAssets.heroCinematic.@object as GameObject).GetComponent<EndGameCutscene>();
                        cutscenePlayer.OnFinished = _OnCinematicEnded;
                        cutscenePlayer.Play();
                    }
                    else
                    {
                        Debug.LogError("Cannot find hero victory cinematic in match assets!");
                    }
                    break;
                case MatchResult.BOSS_WIN:
                    if (mAssets.bossCinematic && mAssets.bossCinematic.@object)
                    {
                        EndGameCutscene cutscenePlayer = Instantiate(mAssets.bossCinematic.@object as GameObject).GetComponent<EndGameCutscene>();
                        cutscenePlayer.OnFinished = _OnCinematicEnded;
                        cutscenePlayer.Play();
                    }
                    else
                    {
                        Debug.LogError("Cannot find boss victory cinematic in match assets!");
                    }
                    break;
                default:
                    // No cinematics - cannot keep players stuck on the match scene if there's nothing to see
                    _loadLobbyOnReset = false;
                    _OnCinematicEnded();
                    break;
            }
        }

        void _OnCinematicEnded()
        {
            // The loot sequence runs first, and the match then resets to SETUP and the lobby game
            // state is activated.
            StartCoroutine(_LootSequence(delegate()
            {
                // Return to room
                _manager.SetState(MatchManager.State.RESET);
                GameState<GameStateLobby>.Activate();
            }));
        }

        /// <summary>
        /// Shows the loot cutscene only when items were collected and the asset exists; OnCompleted
        /// is called in every case, after the cutscene has finished and been destroyed.
        /// </summary>
        private IEnumerator _LootSequence(System.Action OnCompleted)
        {
            if (_itemDispatchListener.GetItems().Count != 0)
            {
                MatchAssets mAssets = assets.Get<MatchAssets>();

                GameObject _cutsceneObj;
                if (mAssets.lootCinematic && mAssets.lootCinematic.@object)
                {
                    _cutsceneObj = Instantiate(mAssets.lootCinematic.@object as GameObject);
                    LootCutscene _lootCutscene = _cutsceneObj.GetComponent<LootCutscene>();
                    _lootCutscene.Items = _itemDispatchListener.GetItems();
                    int winningTeam = GameManagers.Match.Mode.GetWinningTeam();
                    // The cutscene shows victory when any local human is on the winning team;
                    // after a draw the winning team is 0 and no one matches.
                    IGameRoomPlayer team = GameManagers.Room.FindLocalPlayer(p => (p.TeamId == winningTeam && p.IsHuman()));

                    _lootCutscene.SetVictoryStatus(team != null);
                    _lootCutscene.Play();

                    yield return new WaitWhile(() => _lootCutscene.IsPlaying());

                    Destroy(_lootCutscene.gameObject);
                }
            }

            OnCompleted?.Invoke();
        }

        #endregion

        #region Modifier Setup

        /// <summary>
        /// Only the life pool can be requested by id; any other id returns null.
        /// </summary>
        public override IEventData GetEventData(int eventId)
        {
            if (eventId == e_lifePoolCount)
            {
                return new IntEventData(LifePoolCount);
            }

            return null;
        }

        /// <summary>
        /// Applies values received on the mode event channel after the base handler runs.
        /// </summary>
        protected override void _OnModeEvent(int eventId, IEventData data)
        {
            base._OnModeEvent(eventId, data);

            switch (eventId)
            {
                case e_lifePoolCount:
                    // Goes through the clamping setter, so the game event fires on each client.
                    LifePoolCount = (data as IntEventData).value;
                    break;
                case e_matchResult:
                    _result = (MatchResult)(data as IntEventData).value;
                    // On a boss win the camera focuses on the boss geometry if a camera exists.
                    if(_result == MatchResult.BOSS_WIN && PlayerEntity.bossPlayer != null)
                    {
                        GameCamera.instance?.PlayEvent(GameCamera.GameCameraEvent.FocusTargetGeneric, 
                            GameCamera.FocusTargetData.Create(PlayerEntity.bossPlayer.AvatarState.avatar.Geometry));
                    }
                    break;
                case e_mapOptions:
                    MapOptions = (data as IntArrayEventData).values;
                    break;
                case e_bossKiller:
                    // The master already holds BossKiller from _StopMatch; other clients look up
                    // the player from the group id and local id pair.
                    if (!GameManagers.Match.IsMaster())
                    {
                        // Find boss killer on player
                        int gId = (data as IntArrayEventData).values[0];
                        int pId = (data as IntArrayEventData).values[1];
                        BossKiller = GameManagers.Room.FindPlayer(p => p.GroupId == gId && p.Description.localId == pId);
                    }
                    // _StopMatch sends the result before the killer, so _result is already set
                    // when the focus on the viking who killed the boss is decided.
                    if(BossKiller != null && _result == MatchResult.HERO_WIN)
                    {
                        var entity = PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer == BossKiller);
                        if(entity != null)
                        {
                            GameCamera.instance?.PlayEvent(GameCamera.GameCameraEvent.FocusTargetGeneric, 
                                GameCamera.FocusTargetData.Create(entity.AvatarState.avatar.Geometry, true));
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Game Methods

        /// <summary>
        /// Ends the match as a boss win when the life pool is exactly 0 and no hero other than the
        /// given one is alive.
        /// </summary>
        private void _CheckVikingEndGameCondition(AvatarState playerState)
        {
            // Boss win only counts after the last life of the last viking is spent and all targets are dead!
            if (_lifePoolCount == 0)
            {
                bool winCondition = true;
                foreach (HeroPlayer player in PlayerEntity.allHeroPlayers)
                {
                    // The dying or leaving player's own state is skipped, since it may still read
                    // as alive when this runs.
                    if (player.avatarState.CurrentState == AvatarState.State.Alive && player.avatarState != playerState)
                    {
                        winCondition = false;
                        break;
                    }
                }
                if (winCondition)
                {
                    _StopMatch(MatchResult.BOSS_WIN);
                }
            }
        }

        #endregion
    }
}
