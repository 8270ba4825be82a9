using System;
using System.Collections;
using System.Collections.Generic;
using Bolt.Matchmaking;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using UdpKit;
using UdpKit.Platform;
using UdpKit.Platform.Photon;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Starts Bolt as host or client in a region, lists the sessions a client can join, joins one,
    /// and reports joins, failures and disconnects to the room and the menus.
    /// </summary>
    public class PhotonConnectionManager : Bolt.GlobalEventListener
    {
        public static PhotonConnectionManager Instance { get; private set; }

        public event JoinGameSuccessHandler OnJoinGameSuccess;
        public event JoinGameFailedHandler OnJoinGameFailed;
        public event DisconnectHandler OnDisconnected;
        public event MatchesListHandler OnMatchesListUpdate;

        private PlatformTokenManager _tokenManager;
        private PhotonPlatform _platform;
        private Coroutine _startRoutine;
        private bool _ready;
        private bool _waitingForMode;
        private bool _shutdownAsked;

        /// <summary>
        /// The session a join is under way for; null when none is, or when the join was aborted.
        /// </summary>
        private PhotonSession _joiningSession;

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void StartBoltServer(string region)
        {
            _Start(true, region);
        }

        public void StartBoltClient(string region)
        {
            _Start(false, region);
        }

        /// <summary>
        /// The key is the host's privacy key; -1 sends the key the player last entered.
        /// </summary>
        public void JoinSession(PhotonSession session, int key)
        {
            if (!BoltNetwork.IsClient)
            {
                Debug.LogError("JoinSession: Bolt is not running as a client");
                if (OnJoinGameFailed != null)
                {
                    OnJoinGameFailed("Not running as client");
                }
                return;
            }

            ServerConnectToken token = new ServerConnectToken
            {
                moniker = PlatformManager.Instance.Users.Moniker(),
                groupSize = InputManager.Instance.CouchSize,
                joinKey = key >= 0 ? key : PlatformManager.Instance.GameSettings.joinPrivacyKey.Value
            };

            _joiningSession = session;
            BoltMatchmaking.JoinSession(session, token);
        }

        /// <summary>
        /// Drops the join under way, so its result is not reported.
        /// </summary>
        public void AbortJoin()
        {
            _joiningSession = null;
        }

        /// <summary>
        /// A start waiting for the mode left to be cleared is kept (see _StartRoutine).
        /// </summary>
        public void Shutdown()
        {
            if (_startRoutine != null && !_waitingForMode)
            {
                StopCoroutine(_startRoutine);
                _startRoutine = null;
            }

            _ready = false;
            _joiningSession = null;

            if (BoltNetwork.IsRunning)
            {
                _shutdownAsked = true;
                BoltLauncher.Shutdown();
            }
        }

        /// <summary>
        /// Tells every client the host is closing before Bolt shuts down.
        /// </summary>
        public void ShutdownBoltServer()
        {
            if (BoltNetwork.IsServer)
            {
                foreach (BoltConnection connection in BoltNetwork.Connections)
                {
                    connection.Disconnect(new DisconnectToken { reason = DisconnectReason.ServerShutdown });
                }
            }

            Shutdown();
        }

        public void ShutdownBoltClient()
        {
            if (BoltNetwork.IsClient && BoltNetwork.Server != null)
            {
                BoltNetwork.Server.Disconnect(new DisconnectToken { reason = DisconnectReason.ClientLeaving });
            }

            Shutdown();
        }

        /// <summary>
        /// True once Bolt has finished starting as host or client.
        /// </summary>
        public bool IsNetworkReady()
        {
            return _ready && BoltNetwork.IsRunning;
        }

        public bool IsNetworkRunning()
        {
            return BoltNetwork.IsRunning;
        }

        /// <summary>
        /// The region code Bolt runs in; empty until it is ready.
        /// </summary>
        public string GetCurrentRegion()
        {
            if (!IsNetworkReady() || _platform == null || _platform.PhotonConfig.Region == null)
            {
                return string.Empty;
            }

            return _platform.PhotonConfig.Region.Code;
        }

        /// <summary>
        /// False once the online game is gone: Bolt stopped, or a client lost its host.
        /// </summary>
        public bool CheckPlatformNetwork()
        {
            return BoltNetwork.IsRunning && (BoltNetwork.IsServer || BoltNetwork.Server != null);
        }

        public PlatformTokenManager GetTokenManager()
        {
            if (_tokenManager == null)
            {
                _tokenManager = new SteamTokenManager();
            }

            return _tokenManager;
        }

        public BoltConnection FindConnection(Predicate<BoltConnection> match)
        {
            foreach (BoltConnection connection in BoltNetwork.Connections)
            {
                if (match(connection))
                {
                    return connection;
                }
            }

            return null;
        }

        private void _Start(bool server, string region)
        {
            if (_startRoutine != null)
            {
                StopCoroutine(_startRoutine);
            }

            _waitingForMode = false;
            _startRoutine = StartCoroutine(_StartRoutine(server, region));
        }

        /// <summary>
        /// A running Bolt is shut down first, since it cannot start again until it has stopped.
        /// </summary>
        private IEnumerator _StartRoutine(bool server, string region)
        {
            _ready = false;
            _joiningSession = null;

            // Asked for at the menu while the mode left is still being cleared (the match list's client, restarted on
            // back from a failed join), the start waits for it, and a frame more: the mode's room and the menu state
            // shut that mode's network down meanwhile.
            if (GameState<GameStateMenu>.IsActive && GameManagers.ModeManager.SelectedMode != null)
            {
                _waitingForMode = true;
                yield return new WaitUntil(() => GameManagers.ModeManager.SelectedMode == null);
                yield return null;
                _waitingForMode = false;
            }

            if (BoltNetwork.IsRunning)
            {
                _shutdownAsked = true;
                BoltLauncher.Shutdown();
            }

            yield return new WaitWhile(() => BoltNetwork.IsRunning);

            // An empty region leaves the choice to the platform.
            _platform = new PhotonPlatform(null);
            _platform.PhotonConfig.Region = PhotonRegion.GetRegion(region);
            BoltLauncher.SetUdpPlatform(_platform);

            if (server)
            {
                BoltLauncher.StartServer(-1);
            }
            else
            {
                BoltLauncher.StartClient(-1);
            }

            _startRoutine = null;
        }

        /// <summary>
        /// Both ends register the same token classes in the same order, before anything carries
        /// them.
        /// </summary>
        public override void BoltStartBegin()
        {
            base.BoltStartBegin();

            _shutdownAsked = false;

            BoltNetwork.RegisterTokenClass<ServerConnectToken>();
            BoltNetwork.RegisterTokenClass<ServerAcceptToken>();
            BoltNetwork.RegisterTokenClass<LateJoin_ServerAcceptToken>();
            BoltNetwork.RegisterTokenClass<DisconnectToken>();
            BoltNetwork.RegisterTokenClass<RoomPlayerToken>();
            BoltNetwork.RegisterTokenClass<CharacterDescriptionToken>();
            BoltNetwork.RegisterTokenClass<CustomizationConfigToken>();
            BoltNetwork.RegisterTokenClass<PlayerSpawnProtocolToken>();
            BoltNetwork.RegisterTokenClass<ActorSpawnProtocolToken>();
            BoltNetwork.RegisterTokenClass<PlayerScoreToken>();
            BoltNetwork.RegisterTokenClass<TournamentRulesDataToken>();
            BoltNetwork.RegisterTokenClass<TournamentMatchDataToken>();
            GetTokenManager().RegisterTokens();

            EventProtocolTokenFactory.Reset();
            EventProtocolTokenFactory.RegisterTokens();
        }

        public override void BoltStartDone()
        {
            base.BoltStartDone();

            _ready = BoltNetwork.IsRunning;
        }

        /// <summary>
        /// A host's Bolt that shuts down unasked lost its network, and the game it hosts or is starting with it: the
        /// notice shows, then the menu, as for a client that lost its host (PhotonGameRoom.OnDisconnected). A host
        /// being started from the menu (the match list, the quick match) leaves the screen on top as its back does; a
        /// list joining a mimic's game leaves it as a list not joining does, not going back to its rows.
        /// </summary>
        public override void BoltShutdownBegin(Bolt.AddCallback registerDoneCallback)
        {
            base.BoltShutdownBegin(registerDoneCallback);

            if (!_shutdownAsked && BoltNetwork.IsServer)
            {
                Menu top = MenuManager.Top;
                System.Action toMenu = GameState<GameStateMenu>.IsActive
                    ? () => { (top as MatchListMenu)?.ShowMatches(); top.OnBackPressed(); }
                    : (System.Action)GameState<GameStateMenu>.Activate;
                SystemMenu<NetworkDisconnectMenu>.Show(NetworkDisconnectMenuParams.Create(
                    NetworkDisconnectReason.DisconnectedFromNetwork, 1.4f, toMenu));
            }

            _ready = false;
        }

        /// <summary>
        /// Only sessions this build can join are listed. While an invite is being followed, the
        /// invited host's session is joined, and a list without it fails the join.
        /// </summary>
        public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
        {
            base.SessionListUpdated(sessionList);

            List<PhotonSession> matches = new List<PhotonSession>();
            foreach (KeyValuePair<Guid, UdpSession> pair in sessionList)
            {
                PhotonSession session = pair.Value as PhotonSession;
                if (session != null && GetTokenManager().IsValidSession(session))
                {
                    matches.Add(session);
                }
            }

            PlatformNetwork.LobbyInvite invite = PlatformManager.Instance.Network.GetActiveInvite();
            if (GameStateJoin.IsActive && invite != null && _joiningSession == null)
            {
                PhotonSession invited = matches.Find(s => GetTokenManager().IsHostLobby(s, invite.Lobby));
                if (invited != null)
                {
                    JoinSession(invited, invite.Key);
                }
                else if (OnJoinGameFailed != null)
                {
                    OnJoinGameFailed("Invited session not found");
                }
            }

            if (OnMatchesListUpdate != null)
            {
                OnMatchesListUpdate(matches, GetTokenManager());
            }
        }

        public override void ConnectFailed(UdpEndPoint endpoint, Bolt.IProtocolToken token)
        {
            base.ConnectFailed(endpoint, token);

            if (_joiningSession == null)
            {
                return;
            }

            Debug.LogWarningFormat("Could not join session {0}", _joiningSession.HostName);
            _joiningSession = null;

            if (OnJoinGameFailed != null)
            {
                OnJoinGameFailed("Connection failed");
            }
        }

        /// <summary>
        /// On a client this is the join to the host; on the host, a client that joined.
        /// </summary>
        public override void Connected(BoltConnection connection)
        {
            base.Connected(connection);

            PhotonSession session = _joiningSession;
            _joiningSession = null;

            if (OnJoinGameSuccess != null)
            {
                OnJoinGameSuccess(connection, session);
            }
        }

        public override void Disconnected(BoltConnection connection)
        {
            base.Disconnected(connection);

            if (OnDisconnected != null)
            {
                OnDisconnected(connection);
            }
        }
    }
}
