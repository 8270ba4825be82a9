// Stand-in for Bolt's core: runs Bolt in this process as host or client, and delivers callbacks, events, entities and commands.
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;
using UnityEngine.Hosting;
using Object = UnityEngine.Object;

namespace BoltInternal
{
    /// <summary>
    /// One Bolt per process. Peers other than this one exist only as loopback clients of a running
    /// server. Callbacks that Bolt raises on its own (start done, connected, disconnected, failed
    /// joins) and events sent to local listeners arrive at the next poll, once a frame.
    /// </summary>
    internal static class BoltCore
    {
        enum Mode
        {
            None,
            Server,
            Client
        }

        static Mode s_mode;
        static bool s_shuttingDown;
        /// <summary>Counts starts and shutdowns; work queued for an earlier run is dropped.</summary>
        static int s_run;
        static UdpPlatform s_platform;
        static BoltPoll s_poll;
        static ushort s_nextPort = 1;
        static int s_nextEntityId;

        static readonly List<Action> s_pending = new List<Action>();
        static readonly List<Event> s_events = new List<Event>();
        static readonly List<Action> s_shutdownDone = new List<Action>();
        static readonly List<BoltConnection> s_connections = new List<BoltConnection>();
        static readonly List<BoltEntity> s_entities = new List<BoltEntity>();
        static readonly Dictionary<int, GameObject> s_prefabs = new Dictionary<int, GameObject>();
        /// <summary>Sessions published in this process; the host's own is removed when it shuts down.</summary>
        static readonly Dictionary<Guid, UdpSession> s_sessions = new Dictionary<Guid, UdpSession>();
        static PhotonSession s_ownSession;

        static bool s_answering;
        static UdpEndPoint s_requestEndpoint;
        static bool s_accepted;
        static IProtocolToken s_acceptToken;

        static BoltCore()
        {
            Host.Booted += _Reset;
        }

        /// <summary>A new engine boot starts with no Bolt, as a new process would.</summary>
        static void _Reset()
        {
            s_mode = Mode.None;
            s_shuttingDown = false;
            s_run++;
            s_platform = null;
            s_poll = null;
            s_nextPort = 1;
            s_nextEntityId = 0;
            s_pending.Clear();
            s_events.Clear();
            s_shutdownDone.Clear();
            s_connections.Clear();
            s_entities.Clear();
            s_prefabs.Clear();
            s_sessions.Clear();
            s_ownSession = null;
            s_answering = false;
            Tokens.Clear();
        }

        internal static bool IsRunning { get { return s_mode != Mode.None; } }
        internal static bool IsServer { get { return s_mode == Mode.Server; } }
        internal static bool IsClient { get { return s_mode == Mode.Client; } }

        internal static BoltConnection[] Connections { get { return s_connections.ToArray(); } }

        internal static void SetPlatform(UdpPlatform platform)
        {
            s_platform = platform;
        }

        internal static void RegisterPrefab(PrefabId id, GameObject prefab)
        {
            s_prefabs[id.Value] = prefab;
        }

        // ---------------------------------------------------------------- start and shutdown

        internal static void Start(bool server)
        {
            if (IsRunning)
            {
                Debug.LogError("Bolt: already running, shut it down before starting again");
                return;
            }

            s_mode = server ? Mode.Server : Mode.Client;
            s_run++;

            if (s_poll == null)
            {
                GameObject go = new GameObject("BoltPoll");
                Object.DontDestroyOnLoad(go);
                s_poll = go.AddComponent<BoltPoll>();
            }

            if (s_platform != null)
            {
                s_platform.OnStart();
            }

            ForEachListener(l => l.BoltStartBegin());
            _Later(() =>
            {
                ForEachListener(l => l.BoltStartDone());
                if (IsClient)
                {
                    Map<Guid, UdpSession> list = new Map<Guid, UdpSession>(new Dictionary<Guid, UdpSession>(s_sessions));
                    ForEachListener(l => l.SessionListUpdated(list));
                }
            });
        }

        /// <summary>
        /// Listeners hear BoltShutdownBegin now; the shutdown itself completes at the next poll,
        /// or at once when immediate.
        /// </summary>
        internal static void Shutdown(bool immediate)
        {
            if (!IsRunning)
            {
                return;
            }

            if (!s_shuttingDown)
            {
                s_shuttingDown = true;
                ForEachListener(l => l.BoltShutdownBegin(done => s_shutdownDone.Add(done)));
            }
            else if (!immediate)
            {
                return;
            }

            if (immediate)
            {
                _CompleteShutdown();
            }
            else
            {
                _Later(_CompleteShutdown);
            }
        }

        static void _CompleteShutdown()
        {
            foreach (BoltConnection connection in s_connections.ToArray())
            {
                _Close(connection, null);
                ForEachListener(l => l.Disconnected(connection));
            }

            foreach (BoltEntity entity in s_entities.ToArray())
            {
                if (entity != null)
                {
                    _Detach(entity);
                    Object.Destroy(entity.gameObject);
                }
            }
            s_entities.Clear();

            if (s_ownSession != null)
            {
                s_sessions.Remove(s_ownSession.Id);
                s_ownSession = null;
            }

            s_events.Clear();
            Tokens.Clear();
            s_mode = Mode.None;
            s_shuttingDown = false;
            s_run++;

            Action[] done = s_shutdownDone.ToArray();
            s_shutdownDone.Clear();
            foreach (Action callback in done)
            {
                _Try(callback);
            }
        }

        // ---------------------------------------------------------------- poll

        internal static void Poll()
        {
            if (IsRunning && !s_shuttingDown && Application.internetReachability == NetworkReachability.NotReachable)
            {
                _NetworkLost();
            }

            Action[] pending = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action action in pending)
            {
                action();
            }

            Event[] events = s_events.ToArray();
            s_events.Clear();
            foreach (Event evnt in events)
            {
                _Deliver(evnt);
            }

            s_entities.RemoveAll(e => e == null);
            foreach (BoltEntity entity in s_entities.ToArray())
            {
                // Only SimulateController is called here; Bolt also calls SimulateOwner on the
                // owner's behaviours each simulation step, which this stub never does.
                if (entity == null || !entity.IsAttached || !entity.hasControl && entity.controller == null)
                {
                    continue;
                }

                EntityBehaviour[] behaviours = entity.GetComponents<EntityBehaviour>();
                foreach (EntityBehaviour behaviour in behaviours)
                {
                    if (entity.hasControl && _IsLive(behaviour)) _Try(behaviour.SimulateController);
                }

                // Each queued command runs once, with IsFirstExecution true and resetState false.
                // In Bolt, the controller also re-executes its unacknowledged commands with
                // IsFirstExecution false after the owner's correction, passing resetState true for
                // the corrected one.
                foreach (Command command in entity.TakeCommands())
                {
                    command.IsFirstExecution = true;
                    foreach (EntityBehaviour behaviour in behaviours)
                    {
                        if (_IsLive(behaviour)) _Try(() => behaviour.ExecuteCommand(command, false));
                    }
                    command.IsFirstExecution = false;
                }
            }

            _SendStates();
        }

        /// <summary>
        /// The owner sends each connection the state properties of its entities that changed since the last poll,
        /// the Transform property when its transform moved.
        /// </summary>
        static void _SendStates()
        {
            foreach (BoltEntity entity in s_entities)
            {
                NetworkState state = entity != null && entity.IsAttached && entity.IsOwner ? entity.State : null;
                if (state == null)
                {
                    continue;
                }
                Dictionary<string, object> changed = new Dictionary<string, object>();
                foreach (string path in state.changed)
                {
                    changed[path] = state.Value(path);
                }
                state.changed.Clear();
                if (state.simulate != null && (state.simulate.position != state.sentPosition || state.simulate.rotation != state.sentRotation))
                {
                    state.sentPosition = state.simulate.position;
                    state.sentRotation = state.simulate.rotation;
                    changed["Transform"] = state.sentPosition;
                }
                if (changed.Count > 0 && IsServer)
                {
                    _ToClients(entity, EntityUpdate.Kinds.State, changed);
                }
            }
        }

        /// <summary>Tells every connection (or the one given) of the entity.</summary>
        static void _ToClients(BoltEntity entity, EntityUpdate.Kinds kind, Dictionary<string, object> state = null, BoltConnection only = null)
        {
            foreach (BoltConnection connection in s_connections)
            {
                if (connection.loopback == null || only != null && connection != only)
                {
                    continue;
                }
                connection.loopback.EntityUpdates.Add(new EntityUpdate
                {
                    Kind = kind,
                    Entity = entity.networkId,
                    Prefab = s_prefabs.ContainsKey(entity.prefabId) ? s_prefabs[entity.prefabId].name : null,
                    AttachToken = kind == EntityUpdate.Kinds.Attached ? Tokens.RoundTrip(entity.AttachToken) : null,
                    Position = entity.State != null && entity.State.simulate != null ? entity.State.simulate.position : entity.transform.position,
                    Rotation = entity.State != null && entity.State.simulate != null ? entity.State.simulate.rotation : entity.transform.rotation,
                    State = state
                });
            }
        }

        /// <summary>The host gave control of the entity to a connection, or took it back.</summary>
        internal static void ControlChanged(BoltEntity entity, BoltConnection previous)
        {
            if (!entity.IsAttached || previous == entity.controller)
            {
                return;
            }
            if (previous != null)
            {
                _ToClients(entity, EntityUpdate.Kinds.ControlLost, null, previous);
            }
            if (entity.controller != null)
            {
                _ToClients(entity, EntityUpdate.Kinds.ControlGained, null, entity.controller);
            }
        }

        /// <summary>A command from the connection that controls the entity; another connection's is dropped.</summary>
        internal static void CommandFrom(LoopbackClient client, int entityId, Command command)
        {
            BoltEntity entity = s_entities.Find(e => e != null && e.IsAttached && e.networkId == entityId);
            if (entity == null || entity.controller != client.Connection || !s_connections.Contains(client.Connection))
            {
                return;
            }
            entity.ReceiveCommand(command.WireCopy());
        }

        internal static bool IsConnected(BoltConnection connection)
        {
            return s_connections.Contains(connection);
        }

        /// <summary>
        /// This machine lost its network: every connection times out (the host's listeners hear Disconnected), then
        /// Bolt shuts down, as it does when it loses the Photon cloud.
        /// </summary>
        static void _NetworkLost()
        {
            Debug.LogWarning("Bolt: the network is not reachable, shutting down");
            foreach (BoltConnection connection in s_connections.ToArray())
            {
                _Close(connection, null);
                connection.DisconnectReason = UdpConnectionDisconnectReason.Timeout;
                ForEachListener(l => l.Disconnected(connection));
            }
            Shutdown(false);
        }

        /// <summary>Runs the action at the next poll, unless Bolt has started or stopped since.</summary>
        static void _Later(Action action)
        {
            int run = s_run;
            s_pending.Add(() =>
            {
                if (run == s_run) action();
            });
        }

        // ---------------------------------------------------------------- events

        internal static void Send(Event evnt)
        {
            if (!IsRunning)
            {
                Debug.LogWarning("Bolt: not running, " + evnt.GetType().Name + " is not sent");
                return;
            }

            evnt.RaisedBy = null;
            switch (evnt.kind)
            {
                case Event.Kind.Global:
                    GlobalTargets targets = evnt.globalTargets;
                    if (targets == GlobalTargets.Everyone ||
                        targets == GlobalTargets.OnlyServer && IsServer ||
                        targets == GlobalTargets.AllClients && IsClient)
                    {
                        s_events.Add(evnt);
                    }
                    // A client has no connection in this stub, so its Global events reach only its
                    // own listeners, and OnlyServer ones reach none; Bolt sends a client's
                    // OnlyServer and Everyone events to the server.
                    if (IsServer && targets != GlobalTargets.OnlyServer)
                    {
                        foreach (BoltConnection connection in s_connections)
                        {
                            _SendTo(connection, evnt);
                        }
                    }
                    break;

                case Event.Kind.Connection:
                    if (evnt.connection != null)
                    {
                        _SendTo(evnt.connection, evnt);
                    }
                    break;

                case Event.Kind.Entity:
                    if (_ReachesSelf(evnt.entity, evnt.entityTargets))
                    {
                        s_events.Add(evnt);
                    }
                    if (IsServer && evnt.entity != null && evnt.entity.IsAttached)
                    {
                        foreach (BoltConnection connection in s_connections)
                        {
                            if (_ReachesConnection(evnt.entity, evnt.entityTargets, connection))
                            {
                                _SendTo(connection, evnt);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>Entity events the host sends reach a connection by its role for the entity (the owner is the host).</summary>
        static bool _ReachesConnection(BoltEntity entity, EntityTargets targets, BoltConnection connection)
        {
            return targets == EntityTargets.Everyone || targets == EntityTargets.EveryoneExceptOwner
                || targets == EntityTargets.OnlyController && entity.controller == connection;
        }

        /// <summary>Entity events reach this peer by its role for the entity (and the connections by theirs, _ReachesConnection).</summary>
        static bool _ReachesSelf(BoltEntity entity, EntityTargets targets)
        {
            if (entity == null || !entity.IsAttached)
            {
                return false;
            }

            switch (targets)
            {
                case EntityTargets.Everyone:
                case EntityTargets.OnlySelf:
                    return true;
                case EntityTargets.EveryoneExceptOwner:
                    return !entity.IsOwner;
                case EntityTargets.OnlyOwner:
                    return entity.IsOwner;
                case EntityTargets.OnlyController:
                    return entity.hasControl;
            }
            return false;
        }

        static void _SendTo(BoltConnection connection, Event evnt)
        {
            if (connection.loopback != null && s_connections.Contains(connection))
            {
                connection.loopback.Received.Add(evnt.WireCopy());
            }
        }

        static void _Deliver(Event evnt)
        {
            if (evnt.kind == Event.Kind.Entity)
            {
                if (evnt.entity == null || !evnt.entity.IsAttached)
                {
                    return;
                }
                foreach (EntityBehaviour behaviour in evnt.entity.GetComponents<EntityBehaviour>())
                {
                    if (_IsLive(behaviour)) _Try(() => evnt.Dispatch(behaviour));
                }
            }
            else
            {
                ForEachListener(l => evnt.Dispatch(l));
            }
        }

        /// <summary>
        /// An event raised by a loopback client reaches the host's listeners when its target takes
        /// in the host, the other clients when it takes in them, and the client itself when it takes in
        /// every client.
        /// </summary>
        internal static void RaiseFrom(LoopbackClient client, Event evnt)
        {
            if (!IsServer || !s_connections.Contains(client.Connection))
            {
                Debug.LogWarning("Bolt: " + client.Connection + " is not connected, " + evnt.GetType().Name + " is not sent");
                return;
            }
            if (evnt.kind != Event.Kind.Global)
            {
                Debug.LogWarning("Bolt: a loopback client raises an entity event by the entity's number");
                return;
            }

            Event received = evnt.WireCopy();
            received.RaisedBy = client.Connection;
            GlobalTargets targets = evnt.globalTargets;
            if (targets == GlobalTargets.Everyone || targets == GlobalTargets.AllClients)
            {
                client.Received.Add(evnt);
            }
            if (targets != GlobalTargets.AllClients)
            {
                s_events.Add(received);
            }
            if (targets != GlobalTargets.OnlyServer)
            {
                foreach (BoltConnection connection in s_connections)
                {
                    if (connection != client.Connection) _SendTo(connection, received);
                }
            }
        }

        /// <summary>
        /// An entity event raised by a loopback client reaches the host (the owner) as the host's own would (but for
        /// OnlySelf, which is the client), and each client its target takes in, the client itself among them.
        /// </summary>
        internal static void RaiseFrom(LoopbackClient client, int entityId, Event evnt)
        {
            BoltEntity entity = s_entities.Find(e => e != null && e.IsAttached && e.networkId == entityId);
            if (!IsServer || !s_connections.Contains(client.Connection) || entity == null)
            {
                Debug.LogWarning("Bolt: no entity " + entityId + " for " + client.Connection + ", " + evnt.GetType().Name + " is not sent");
                return;
            }

            Event received = evnt.WireCopy();
            received.RaisedBy = client.Connection;
            received.entity = entity;
            EntityTargets targets = evnt.entityTargets;
            if (targets != EntityTargets.OnlySelf && _ReachesSelf(entity, targets))
            {
                s_events.Add(received);
            }
            foreach (BoltConnection connection in s_connections)
            {
                bool self = connection == client.Connection;
                if (_ReachesConnection(entity, targets, connection) || targets == EntityTargets.OnlySelf && self)
                {
                    if (self) client.Received.Add(evnt);
                    else _SendTo(connection, received);
                }
            }
        }

        // ---------------------------------------------------------------- connections

        internal static LoopbackClient ConnectLoopback(IProtocolToken connectToken)
        {
            if (!IsServer || s_shuttingDown)
            {
                Debug.LogError("Bolt: no host is running to connect to");
                return null;
            }

            UdpEndPoint endpoint = new UdpEndPoint(s_nextPort++);
            IProtocolToken received = Tokens.RoundTrip(connectToken);

            s_answering = true;
            s_requestEndpoint = endpoint;
            s_accepted = false;
            s_acceptToken = null;
            ForEachListener(l => l.ConnectRequest(endpoint, received));
            s_answering = false;

            // Here a request is accepted only if Accept comes during the ConnectRequest callbacks,
            // and one that no listener answers is refused. In Bolt, under manual accepting, Accept
            // or Refuse may come later while the request waits, and under automatic accepting
            // ConnectRequest is not raised at all.
            if (!s_accepted)
            {
                Debug.Log("Bolt: connection from " + endpoint + " refused");
                return null;
            }

            BoltConnection connection = new BoltConnection(endpoint)
            {
                ConnectToken = received,
                AcceptToken = s_acceptToken
            };
            LoopbackClient client = new LoopbackClient(connection, Tokens.RoundTrip(s_acceptToken));
            connection.loopback = client;
            s_connections.Add(connection);
            foreach (BoltEntity entity in s_entities)
            {
                if (entity != null && entity.IsAttached) _ToClients(entity, EntityUpdate.Kinds.Attached, null, connection);
            }

            _Later(() => ForEachListener(l => l.Connected(connection)));
            return client;
        }

        internal static void Accept(UdpEndPoint endpoint, IProtocolToken acceptToken)
        {
            if (!s_answering || s_requestEndpoint.Port != endpoint.Port)
            {
                Debug.LogWarning("Bolt: no connection request from " + endpoint + " to accept");
                return;
            }
            s_accepted = true;
            s_acceptToken = acceptToken;
        }

        internal static void Refuse(UdpEndPoint endpoint)
        {
            if (s_answering && s_requestEndpoint.Port == endpoint.Port)
            {
                s_accepted = false;
            }
        }

        /// <summary>Closes the connection; the host's listeners hear Disconnected at the next poll.</summary>
        internal static void Disconnect(BoltConnection connection, IProtocolToken token)
        {
            if (!s_connections.Contains(connection))
            {
                return;
            }
            _Close(connection, token);
            _Later(() => ForEachListener(l => l.Disconnected(connection)));
        }

        static void _Close(BoltConnection connection, IProtocolToken token)
        {
            s_connections.Remove(connection);
            connection.DisconnectReason = UdpConnectionDisconnectReason.Disconnected;
            connection.DisconnectToken = token;
        }

        // ---------------------------------------------------------------- sessions

        /// <summary>The running host publishes one session, updated on every call.</summary>
        internal static void PublishSession(string name, IProtocolToken token)
        {
            if (!IsServer)
            {
                Debug.LogError("Bolt: only a running host publishes a session");
                return;
            }

            if (s_ownSession == null)
            {
                s_ownSession = new PhotonSession
                {
                    Id = Guid.NewGuid(),
                    Source = UdpSessionSource.Photon
                };
                s_sessions[s_ownSession.Id] = s_ownSession;
            }
            s_ownSession.HostName = name;
            s_ownSession.SetToken(Tokens.ToBytes(token));
        }

        /// <summary>A session of a host in another process, listed with its token; running clients hear the new list.</summary>
        internal static void ListSession(string name, IProtocolToken token)
        {
            if (!IsRunning)
            {
                Debug.LogError("Bolt: not running, the session list is not received");
                return;
            }

            PhotonSession session = new PhotonSession
            {
                Id = Guid.NewGuid(),
                Source = UdpSessionSource.Photon,
                HostName = name
            };
            session.SetToken(Tokens.ToBytes(token));
            s_sessions[session.Id] = session;
            if (IsClient)
            {
                _Later(() =>
                {
                    Map<Guid, UdpSession> list = new Map<Guid, UdpSession>(new Dictionary<Guid, UdpSession>(s_sessions));
                    ForEachListener(l => l.SessionListUpdated(list));
                });
            }
        }

        /// <summary>
        /// The session's host would be another process; none answers here, so the join fails at
        /// the next poll.
        /// </summary>
        internal static void JoinSession(UdpSession session, IProtocolToken token)
        {
            if (!IsClient)
            {
                Debug.LogError("Bolt: joining a session needs a running client");
                return;
            }

            UdpEndPoint endpoint = new UdpEndPoint(s_nextPort++);
            Tokens.ToBytes(token);
            Debug.Log("Bolt: no host answers at " + endpoint + " for session " + (session != null ? session.HostName : "null"));
            _Later(() => ForEachListener(l => l.ConnectFailed(endpoint, token)));
        }

        // ---------------------------------------------------------------- entities

        internal static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
        {
            if (!IsRunning)
            {
                Debug.LogError("Bolt: not running, cannot instantiate " + prefabId);
                return null;
            }

            GameObject prefab;
            if (!s_prefabs.TryGetValue(prefabId.Value, out prefab) || prefab == null)
            {
                Debug.LogError("Bolt: no prefab registered for " + prefabId);
                return null;
            }

            GameObject go = Object.Instantiate(prefab, position, rotation);
            BoltEntity entity = go.GetComponent<BoltEntity>();
            if (entity == null)
            {
                entity = go.AddComponent<BoltEntity>();
            }

            entity.AttachToken = token;
            entity.IsOwner = true;
            entity.IsAttached = true;
            entity.networkId = ++s_nextEntityId;
            entity.prefabId = prefabId.Value;
            s_entities.Add(entity);

            foreach (EntityBehaviour behaviour in go.GetComponents<EntityBehaviour>())
            {
                _Try(behaviour.Attached);
            }
            _ToClients(entity, EntityUpdate.Kinds.Attached);
            ForEachListener(l => l.EntityAttached(entity));
            return entity;
        }

        internal static void Destroy(GameObject go)
        {
            if (go == null)
            {
                return;
            }

            BoltEntity entity = go.GetComponent<BoltEntity>();
            if (entity != null && entity.IsAttached)
            {
                _Detach(entity);
            }
            Object.Destroy(go);
        }

        static void _Detach(BoltEntity entity)
        {
            entity.IsAttached = false;
            s_entities.Remove(entity);
            _ToClients(entity, EntityUpdate.Kinds.Detached);
            foreach (EntityBehaviour behaviour in entity.GetComponents<EntityBehaviour>())
            {
                _Try(behaviour.Detached);
            }
        }

        // ---------------------------------------------------------------- listeners

        /// <summary>Every active and enabled global listener in the scene; one that throws is logged and the rest still run.</summary>
        internal static void ForEachListener(Action<GlobalEventListenerBase> call)
        {
            foreach (GlobalEventListenerBase listener in Object.FindObjectsOfType<GlobalEventListenerBase>())
            {
                if (_IsLive(listener)) _Try(() => call(listener));
            }
        }

        static bool _IsLive(Behaviour behaviour)
        {
            return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        static void _Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
