using System;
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
    /// Nth emote; "Guest leave" disconnects. The guest's game answers each match state the host sends once it has
    /// reached it (as its match manager reports it ready) and prints what it receives: "[Guest] ...".
    /// </summary>
    public static class Guest
    {
        public const string Prefix = "Guest";

        private static LoopbackClient _client;

        /// <summary>The guest's connection to the host, null when it has none.</summary>
        public static LoopbackClient Client => _client;
        private static int _received;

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
                case "leave":
                    _client.Disconnect();
                    _client = null;
                    break;
                default:
                    Console.Error.WriteLine("Guest lines: join [NAME] [HERO|BOSS], ready, unready, vote N, emote N, leave.");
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
            _client = LoopbackClient.Connect(new ServerConnectToken { moniker = name, groupSize = 1, joinKey = -1 });
            _received = 0;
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
        /// token its room publishes (open, one player of the mode's slots), is listed in the Photon lobby. No process
        /// runs that host here, so a join to it fails.
        /// </summary>
        public static void Host(string mode, string name)
        {
            var info = GameData.Asset<Inventory.GameModeInfo>("Item_" + mode + "Online");
            BSONProtocolToken token = PhotonConnectionManager.Instance.GetTokenManager().CreateHostToken(true, info.roomSlotInfos.Length - 1, info.roomSlotInfos.Length);
            token.bson[HostTokenProperties.c_HostName] = name;
            token.bson[HostTokenProperties.c_HostModeId] = info.id;
            HostSessions.List(name + "." + info.id, token);
            Console.Out.WriteLine("[Guest] hosting " + mode + " as " + name);
        }

        /// <summary>What the guest's game does with the events the host sent it since the last frame.</summary>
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
                }
            }
        }

        /// <summary>The guest's game loop: it takes in what the host sent, once a frame.</summary>
        private class GuestGame : MonoBehaviour
        {
            private void Update() => _Receive();
        }
    }
}
