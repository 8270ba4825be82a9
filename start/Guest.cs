using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Bolt;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// A second player's game, connected over the Bolt stand-in's loopback client to the room this process hosts. A typed
    /// line starting with "Guest" plays that player's hands, sending what a remote player's game sends:
    /// "Guest host [MODE] [NAME]" lists a game of that mode that the guest's game hosts (see Host);
    /// "Guest join [NAME] [HERO|BOSS]" connects (its connect token: name, one player, no privacy key) and asks to join that
    /// side; "Guest ready", "Guest unready", "Guest vote N" and "Guest emote N" ready, vote for the Nth map and play the
    /// Nth emote; "Guest leave" disconnects. "Guest hold ACTION=1" holds an input action of the guest's hero (=0 releases),
    /// "Guest press ACTION" presses it for one frame: the guest's game sends the entity it controls a command each frame,
    /// as its hero's controller (PhotonHeroController.PollState) would, from the actions its hero's input reads. The
    /// guest's game answers each match state the host sends once it has reached it (as its match manager reports it
    /// ready) and prints what it receives, one line each: "[Guest] ..." (an entity's state changes once a second). A line
    /// that cannot be played (a mode with no online item, a host with no Photon lobby, a second join) says why, and does
    /// nothing.
    /// </summary>
    public static class Guest
    {
        public const string Prefix = "Guest";

        private static LoopbackClient _client;

        /// <summary>The guest's connection to the host, null when it has none.</summary>
        public static LoopbackClient Client => _client;
        private static int _received;
        private static int _entityUpdates;
        private static MatchManager.State _state;
        private static readonly Dictionary<string, float> _held = new Dictionary<string, float>();
        private static readonly HashSet<string> _pressed = new HashSet<string>();
        /// <summary>The entity the guest controls, its hero's place as the guest's game moves it, the state to print.</summary>
        private static int _controlled;
        private static Vector3 _position;
        private static Quaternion _rotation;
        private static readonly Dictionary<int, Dictionary<string, object>> _changes = new Dictionary<int, Dictionary<string, object>>();
        private static float _printedChanges;
        private static readonly Dictionary<string, float> _printed = new Dictionary<string, float>();

        /// <summary>Plays the guest's line; false if it is not a guest line.</summary>
        public static bool Handle(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0] != Prefix) return false;
            string verb = words.Length > 1 ? words[1].ToLowerInvariant() : "";
            int number = words.Length > 2 && int.TryParse(words[2], out int n) ? n : 0;

            if (verb == "join")
            {
                Join(words.Length > 2 ? words[2] : "Guest",
                    words.Length > 3 && Enum.TryParse(words[3], true, out PlayerFaction side) ? side : PlayerFaction.HERO);
                return true;
            }
            if (verb == "host")
            {
                Host(words.Length > 2 ? words[2] : BossVsVikings.Name, words.Length > 3 ? words[3] : "GuestHost");
                return true;
            }
            if (_client == null)
            {
                Console.Out.WriteLine("[Guest] not connected");
                return true;
            }
            switch (verb)
            {
                case "ready":
                case "unready":
                    RoomPlayerReadyEvent ready = RoomPlayerReadyEvent.Create(GlobalTargets.OnlyServer);
                    ready.GroupId = _GroupId;
                    ready.Ready = verb == "ready";
                    _client.Raise(ready);
                    break;
                case "vote":
                    RoomPlayerVoteEvent vote = RoomPlayerVoteEvent.Create(GlobalTargets.OnlyServer);
                    vote.GroupId = _GroupId;
                    vote.Option = number;
                    _client.Raise(vote);
                    break;
                case "emote":
                    RoomPlayerEmoteEvent emote = RoomPlayerEmoteEvent.Create(GlobalTargets.Everyone);
                    emote.GroupId = _GroupId;
                    emote.Emote = number;
                    _client.Raise(emote);
                    break;
                case "hold":
                case "press":
                    string[] action = string.Join(" ", words.Skip(2)).Split('=');
                    float value = action.Length > 1 && float.TryParse(action[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 1f;
                    if (verb == "press") _pressed.Add(action[0].Trim());
                    else _held[action[0].Trim()] = value;
                    break;
                case "leave":
                    _client.Disconnect();
                    _client = null;
                    break;
                default:
                    Console.Error.WriteLine("Guest lines: join [NAME] [HERO|BOSS], ready, unready, vote N, emote N, hold ACTION=V, press ACTION, leave.");
                    break;
            }
            return true;
        }

        private static int _GroupId => ((ServerAcceptToken)_client.AcceptToken).groupId;

        /// <summary>
        /// Connects with the guest's connect token and, once accepted, asks the host to join its one player (local id 0)
        /// to that side, with the character and customization its game would pick.
        /// </summary>
        public static void Join(string name, PlayerFaction faction)
        {
            if (_client != null && _client.IsConnected)
            {
                Console.Out.WriteLine("[Guest] already connected (group " + _GroupId + "); Guest leave first");
                return;
            }
            _client = LoopbackClient.Connect(new ServerConnectToken { moniker = name, groupSize = 1, joinKey = -1 });
            _received = 0;
            _entityUpdates = 0;
            _controlled = 0;
            _changes.Clear();
            _printed.Clear();
            _printedChanges = 0f;
            _held.Clear();
            if (_client == null)
            {
                Console.Out.WriteLine("[Guest] the host refused the connection");
                return;
            }
            if (UnityEngine.Object.FindObjectOfType<GuestGame>() == null)
                UnityEngine.Object.DontDestroyOnLoad(new GameObject("GuestGame", typeof(GuestGame)));
            Console.Out.WriteLine("[Guest] connected, group " + _GroupId);

            CharacterDescription character = GameManagers.Characters.CreateDescription(faction, 0);
            RoomPlayerJoinEvent join = RoomPlayerJoinEvent.Create(GlobalTargets.OnlyServer);
            join.Name = name;
            join.Faction = (int)faction;
            join.Character = new CharacterDescriptionToken
            {
                avatarId = character.avatarId, gadgetId = character.gadgetId, abilityFlags = character.abilityFlags
            };
            join.Customization = new CustomizationConfigToken
            {
                elementIds = (int[])ProgressionManager.GetCurrentConfig(faction, character.avatarId).elementIds.Clone()
            };
            _client.Raise(join);
        }

        /// <summary>
        /// The guest's game hosts a game of that mode (its online item "Item_MODEOnline"): its session, with the host
        /// token its room publishes (open, one player of the mode's slots), is listed in the Photon lobby, which Bolt
        /// running here reaches. No process runs that host here, so a join to it fails.
        /// </summary>
        public static void Host(string mode, string name)
        {
            var info = GameManagers.Inventory.Database.GetItemInfo("Item_" + mode + "Online") as Inventory.GameModeInfo;
            if (info == null || !BoltNetwork.IsRunning)
            {
                Console.Out.WriteLine(info == null ? "[Guest] no online mode named " + mode
                    : "[Guest] no Photon lobby to list in: Bolt is not running (the match list runs it)");
                return;
            }
            BSONProtocolToken token = PhotonConnectionManager.Instance.GetTokenManager().CreateHostToken(true, info.roomSlotInfos.Length - 1, info.roomSlotInfos.Length);
            token.bson[HostTokenProperties.c_HostName] = name;
            token.bson[HostTokenProperties.c_HostModeId] = info.id;
            HostSessions.List(name + "." + info.id, token);
            Console.Out.WriteLine("[Guest] hosting " + mode + " as " + name);
        }

        /// <summary>What the guest's game does with the events and entity updates the host sent it since the last frame.</summary>
        private static void _Receive()
        {
            if (_client == null) return;
            while (_received < _client.Received.Count)
            {
                Bolt.Event evnt = _client.Received[_received++];
                switch (evnt)
                {
                    case MatchStateEvent state:
                        Console.Out.WriteLine("[Guest] match state " + (MatchManager.State)state.State);
                        _state = (MatchManager.State)state.State;
                        MatchStateReadyEvent stateReady = MatchStateReadyEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
                        stateReady.State = state.State;
                        _client.Raise(stateReady);
                        break;
                    case RoomPlayerAddedEvent added:
                        Console.Out.WriteLine("[Guest] room player added: " + ((RoomPlayerToken)added.Identity).name);
                        break;
                    case RoomPlayerAwardEvent award:
                        Console.Out.WriteLine("[Guest] award " + award.AwardId + " for player g:" + award.GroupId + " i:" + award.LocalId);
                        break;
                    case RoomPlayerJoinRejectEvent _:
                        Console.Out.WriteLine("[Guest] join refused");
                        break;
                    default:
                        // A relay's repeated event (the same ids and data) is printed once a second.
                        string line = "[Guest] " + _Describe(evnt);
                        if (_printed.TryGetValue(line, out float at) && Time.unscaledTime - at < 1f) break;
                        _printed[line] = Time.unscaledTime;
                        Console.Out.WriteLine(line);
                        break;
                }
            }
            while (_client != null && _entityUpdates < _client.EntityUpdates.Count)
            {
                EntityUpdate update = _client.EntityUpdates[_entityUpdates++];
                switch (update.Kind)
                {
                    case EntityUpdate.Kinds.Attached:
                        Console.Out.WriteLine("[Guest] entity " + update.Entity + " attached: " + update.Prefab + " at " + _Text(update.Position) + ", " + _Describe(update.AttachToken));
                        break;
                    case EntityUpdate.Kinds.ControlGained:
                        Console.Out.WriteLine("[Guest] controls entity " + update.Entity);
                        EntityUpdate attached = _client.EntityUpdates.Find(u => u.Entity == update.Entity && u.Kind == EntityUpdate.Kinds.Attached);
                        _controlled = update.Entity;
                        _position = attached.Position;
                        _rotation = attached.Rotation;
                        break;
                    case EntityUpdate.Kinds.ControlLost:
                        Console.Out.WriteLine("[Guest] lost control of entity " + update.Entity);
                        if (_controlled == update.Entity) _controlled = 0;
                        break;
                    case EntityUpdate.Kinds.State:
                        if (!_changes.ContainsKey(update.Entity)) _changes[update.Entity] = new Dictionary<string, object>();
                        foreach (KeyValuePair<string, object> change in update.State) _changes[update.Entity][change.Key] = change.Value;
                        break;
                    case EntityUpdate.Kinds.Detached:
                        Console.Out.WriteLine("[Guest] entity " + update.Entity + " detached");
                        _changes.Remove(update.Entity);
                        if (_controlled == update.Entity) _controlled = 0;
                        break;
                }
            }
            if (Time.unscaledTime - _printedChanges >= 1f)
            {
                _printedChanges = Time.unscaledTime;
                foreach (KeyValuePair<int, Dictionary<string, object>> entity in _changes)
                    Console.Out.WriteLine("[Guest] entity " + entity.Key + " state " + string.Join(", ", entity.Value.Select(c => c.Key + " " + _Text(c.Value))));
                _changes.Clear();
            }
            if (_client != null && !_client.IsConnected)
            {
                Console.Out.WriteLine("[Guest] disconnected");
                _client = null;
            }
        }

        /// <summary>
        /// One tick of the guest's hero input, as its game's hero controller moves the hero (its input's axes, its
        /// speeds, the arena camera's directions, only while the match plays) and its PhotonHeroController sends it.
        /// </summary>
        private static void _SendCommand()
        {
            if (_client == null || _controlled == 0) return;
            IGameRoomPlayer player = GameManagers.Room?.FindPlayer(p => p.GroupId == _GroupId && p.Faction == PlayerFaction.HERO);
            GameObject controller = GameData.Asset<PlayerControllerConfiguration>("PlayerControllers").players
                .Find(p => p.faction == PlayerFaction.HERO).controllerPrefab;
            HeroLocalInput input = controller.GetComponent<HeroLocalInput>();
            if (player == null || input == null) return;
            bool playing = _state == MatchManager.State.PLAY;
            var parameters = GameManagers.Characters.GetPlayerCharacter(player)?.Parameters as HeroParameters;
            Vector2 move = playing ? new Vector2(_Axis(input.strafeAxis), _Axis(input.forwardAxis)) : Vector2.zero;
            move.Normalize();
            Transform camera = GameCamera.instance != null ? GameCamera.instance.transform : null;
            Vector3 forward = camera != null ? camera.forward.WithY(0f).normalized : Vector3.forward;
            Vector3 right = camera != null ? camera.right.WithY(0f).normalized : Vector3.right;
            float speed = parameters == null ? 10f : move.y < 0f ? parameters.reverseSpeed : parameters.moveSpeed;
            Vector3 velocity = forward * move.y * speed + right * move.x * (parameters == null ? 10f : parameters.strafeSpeed);
            _position += velocity * Time.deltaTime;
            if (velocity != Vector3.zero) _rotation = Quaternion.LookRotation(velocity);

            var cmd = VikingControllerCommand.Create();
            cmd.Position = _position;
            cmd.Rotation = _rotation;
            cmd.Movement = move;
            cmd.PrimaryAttack = playing && _pressed.Contains(input.primaryAttack);
            cmd.SecondaryAttack = playing && _pressed.Contains(input.secondaryAttack);
            cmd.SpecialAttack = playing && _pressed.Contains(input.rageAttack);
            _pressed.Clear();
            _client.QueueInput(_controlled, cmd);
            if (cmd.PrimaryAttack) _Launch(player, controller.GetComponent<HeroController>());
        }

        /// <summary>
        /// What the guest's game sends as its hero's attack launches (HeroWeapon_Ranged.SendLaunch, which its item channel,
        /// PhotonPlayerEventsChannel, sends the entity's owner as the controller): the weapon's launch from its hand along
        /// the hero's facing, or at the closest enemy within its controller's aim assist (HeroController.GetCurrentTarget).
        /// Its avatar is the one the host's copy of its hero has (the same weapon, item id and hand).
        /// </summary>
        private static void _Launch(IGameRoomPlayer player, HeroController aim)
        {
            if (!(PlayerEntity.GetPlayerEntity(player)?.AvatarState.avatar?.Weapon is HeroWeapon_Ranged weapon)) return;
            Vector3 forward = _rotation * Vector3.forward;
            TargetManager.AttackTargetsCollection targets = GameManagers.Targeting.GetTargetCollection(aim.ballisticTargetAffiliation);
            AttackTarget target = Enumerable.Range(0, targets.Count).Select(i => targets[i])
                .Where(t => t.IsViable() && t.GetTeamId() != player.TeamId && Vector3.Angle(t.transform.position - _position, forward) < aim.maxAssistAngle)
                .OrderBy(t => Vector3.Angle(t.transform.position - _position, forward)).FirstOrDefault();
            Vector3 direction = target != null && aim.useAimAssist ? (target.transform.position - _position).WithY(0f).normalized : forward;
            Vector3 hand = weapon.WeaponGeometry.position;
            var launch = new AvatarItem.EffectParamsEventData((int)AvatarItem.ItemEvent.EffectCommandParams, 12)
            {
                commandId = (ushort)HeroWeaponEffect_Ranged.Events.LaunchProjectile
            };
            launch.ids[0] = (ushort)DamageType.PrimaryAttack;
            new[]
            {
                1f, direction.x, direction.y, direction.z,
                target == null ? ((HeroWeaponParams_Ranged)weapon.Parameters).basicAttackMaxRange : Vector3.Distance(weapon.transform.position, target.GetBallisticPoint()),
                target == null ? hand.y : target.GetBallisticPoint().y, hand.x, hand.y, hand.z
            }.CopyTo(launch.data, 0);

            PlayerRelaySenderEvent shot = PlayerRelaySenderEvent.Create(null, EntityTargets.OnlyOwner);
            shot.ChannelId = (int)AvatarState.EventCategories.Item;
            shot.EventId = (int)AvatarItem.ItemEvent.EffectCommandParams;
            shot.SenderId = weapon.id;
            shot.Data = EventProtocolTokenFactory.GetToken(launch);
            _client.Raise(_controlled, shot);
        }

        private static float _Axis(string action) => _held.TryGetValue(action, out float value) ? value : 0f;

        /// <summary>An event's or token's type and public fields, as the guest's game reads them.</summary>
        private static string _Describe(object item, int depth = 0)
        {
            if (item == null) return "no token";
            var fields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => f.Name + " " + (_IsRecord(f.GetValue(item)) && depth < 2
                    ? "(" + _Describe(f.GetValue(item), depth + 1) + ")" : _Text(f.GetValue(item))));
            return item.GetType().Name + ": " + string.Join(", ", fields);
        }

        /// <summary>A token or the event data it carries (a class of the game's, not a list or text).</summary>
        private static bool _IsRecord(object value)
            => value != null && value.GetType().IsClass && !(value is string) && !(value is System.Collections.IEnumerable) && !(value is UnityEngine.Object);

        private static string _Text(object value)
        {
            switch (value)
            {
                case null: return "null";
                case Vector3 v: return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
                case Vector2 v: return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", v.x, v.y);
                case Quaternion q: return _Text(q.eulerAngles);
                case float f: return (f + 0f).ToString("0.##", CultureInfo.InvariantCulture);
                case System.Collections.IEnumerable list when !(value is string):
                    return "[" + string.Join(" ", list.Cast<object>().Select(o => _IsRecord(o) ? "(" + _Describe(o, 2) + ")" : _Text(o))) + "]";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The guest's game loop: it takes in what the host sent and sends its hero's command, once a frame.</summary>
        private class GuestGame : MonoBehaviour
        {
            private void Update()
            {
                _Receive();
                _SendCommand();
            }
        }
    }
}
