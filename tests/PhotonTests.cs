using System.Reflection;
using Bolt;
using UdpKit.Platform.Photon;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>An online room hosted in this process over the Bolt stand-in.</summary>
    public class PhotonTests
    {
        public PhotonTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        /// <summary>The platform, input and mode managers, and the connection manager.</summary>
        private static PhotonConnectionManager _Managers()
        {
            new GameObject("Platform", typeof(PlatformAPI), typeof(PlatformNetwork), typeof(PlatformUsers),
                typeof(PlatformStorage), typeof(PlatformAchievements), typeof(PlatformManager));
            new GameObject("Input").AddComponent<InputManager>();
            new GameObject("Modes").AddComponent<GameModeManager>();
            return new GameObject("Network").AddComponent<PhotonConnectionManager>();
        }

        /// <summary>Starts a host through the connection manager and creates its public room with two hero slots.</summary>
        private static void _HostRoom()
        {
            PhotonConnectionManager network = _Managers();
            PlatformManager.Instance.GameSettings.usePrivacy.Value = false;
            network.StartBoltServer("");
            Assert.True(Host.RunUntil(network.IsNetworkReady, 10));

            new GameObject("Avatars").AddComponent<AvatarsDatabase>().avatars = new AvatarsDatabase.FactionAvatars[0];
            var match = new GameObject("Match", typeof(MatchManager), typeof(PhotonMatchManager), typeof(MatchMode));
            var parameters = ScriptableObject.CreateInstance<GameParameters>();
            parameters.heroes = new HeroParameters[0];
            parameters.bosses = new BossParameters[0];
            typeof(MatchMode).GetField("parameters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(match.GetComponent<MatchMode>(), parameters);
            var characters = match.AddComponent<CharacterManager>();
            characters.heroAssets = new PackedAvatarAssets[0];
            characters.bossAssets = new PackedAvatarAssets[0];
            match.AddComponent<PhotonCharacterManager>();
            GameManagers.Match.AddValidJoinableState(MatchManager.State.NONE, false);

            var room = new GameObject("Room", typeof(GameRoom)).GetComponent<GameRoom>();
            room.slotColors = ScriptableObject.CreateInstance<ColorsList>();
            room.slotColors.colors = new[] { Color.red, Color.blue };
            room.gameObject.AddComponent<PhotonGameRoom>();
            GameManagers.Room.ConfigureSlots(new[]
            {
                new GameRoom.RoomSlotInfo { faction = PlayerFaction.HERO },
                new GameRoom.RoomSlotInfo { faction = PlayerFaction.HERO }
            });
            GameManagers.Room.CreateGame();
            Host.Frame();
        }

        [Fact]
        public void HostAddsARemotePlayerWhenItsRoomPlayerJoinEventArrives()
        {
            _HostRoom();
            Assert.Equal(0, GameManagers.Room.Identifier());

            LoopbackClient client = LoopbackClient.Connect(new ServerConnectToken { moniker = "Guest", groupSize = 1, joinKey = -1 });
            Host.Frame();
            RoomPlayerJoinEvent join = RoomPlayerJoinEvent.Create(GlobalTargets.OnlyServer);
            join.Name = "Guest One";
            join.Faction = (int)PlayerFaction.HERO;
            join.Character = new CharacterDescriptionToken();
            join.Customization = new CustomizationConfigToken { elementIds = new int[0] };
            client.Raise(join);
            Host.Frame();

            IGameRoomPlayer guest = GameManagers.Room.FindPlayer(p => p.Description.name == "Guest One");
            Assert.Equal(((ServerAcceptToken)client.AcceptToken).groupId, guest.GroupId);
            Assert.Contains(client.Received, e => e is RoomPlayerAddedEvent added && ((RoomPlayerToken)added.Identity).name == "Guest One");
        }

        [Fact]
        public void PrivateHostRefusesAClientWithAnotherKey()
        {
            _HostRoom();
            PlatformManager.Instance.GameSettings.usePrivacy.Value = true;
            PlatformManager.Instance.GameSettings.hostPrivacyKey.Value = 1234;

            Assert.Null(LoopbackClient.Connect(new ServerConnectToken { moniker = "Stranger", groupSize = 1, joinKey = 1 }));
            Assert.NotNull(LoopbackClient.Connect(new ServerConnectToken { moniker = "Friend", groupSize = 1, joinKey = 1234 }));
        }

        [Fact]
        public void AJoinNoHostAnswersReportsTheFailure()
        {
            PhotonConnectionManager network = _Managers();
            string failure = null;
            network.OnJoinGameFailed += reason => failure = reason;
            network.StartBoltClient("");
            Assert.True(Host.RunUntil(network.IsNetworkReady, 10));

            network.JoinSession(new PhotonSession(), -1);
            Host.Frame();

            Assert.NotNull(failure);
        }
    }
}
