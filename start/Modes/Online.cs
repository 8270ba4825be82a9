using System;
using Bolt;
using TalviNix.Assets;
using TalviNix.CustomParameters;
using TalviNix.Inventory;
using TalviNix.LevelUp;
using TalviNix.StatsAndAwards;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The online counterparts of the versus modes (their items "Item_NAMEOnline", online, in data/mode_NAME.json, which
    /// the online screens pick): beside each mode's local room and managers, its online room (the Photon room with its
    /// GameRoom) and online managers package (the Photon match, character, actor, custom parameters, awards and score
    /// managers with the mode, its match-level events and their announcer), as its GameModeAssets names them. They share
    /// the mode's lobby, maps and match assets.
    /// The characters' entity prefabs get the rigidbody a remote player's network entity moves, the networked prefabs Bolt
    /// instantiates are registered with the Bolt stand-in, and the boot's join state (an invite's join) gets its scene.
    /// </summary>
    public static class Online
    {
        public const string NetworkLine = "Network";

        /// <summary>
        /// "Network off" takes this machine's network away (Application.internetReachability: not reachable; Bolt's
        /// connections then time out and it shuts down), "Network on" gives it back; false if it is not such a line.
        /// </summary>
        public static bool Handle(string line)
        {
            string[] words = line.Trim().Split(' ');
            if (words.Length != 2 || words[0] != NetworkLine || words[1] != "off" && words[1] != "on") return false;
            Application.internetReachability = words[1] == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            Console.Out.WriteLine("[Network] " + Application.internetReachability);
            return true;
        }

        public static void Register()
        {
            Add<BossVsVikingsMode>(BossVsVikings.Name, typeof(LootPolicy), typeof(GameEvents), typeof(GameEventsAnnouncer));
            Add<VikingsVsVikingsMode>(VikingsVsVikings.Name, typeof(LootPolicy), typeof(GameEvents), typeof(GameEventsAnnouncer));

            // A remote player's character is moved through its entity's rigidbody (PhotonPlayerEntity.FixedUpdate).
            foreach (PlayerControllerConfiguration.Prefabs prefabs in GameData.Asset<PlayerControllerConfiguration>("PlayerControllers").players)
                prefabs.entityPrefab.AddComponent<Rigidbody>();
            HostPrefabs.Register(BoltPrefabs.PhotonPlayerEntity, SceneContent.Prefab("PhotonPlayerEntity", typeof(BoltEntity), typeof(PhotonPlayerEntity)));
            HostPrefabs.Register(BoltPrefabs.PhotonActorEntity, SceneContent.Prefab("PhotonActorEntity", typeof(BoltEntity), typeof(PhotonActorEntity)));

            GameHost.Boot.Objects.Find(o => o.GetComponent<BossgardGameStateManager>() != null)
                .GetComponent<BossgardGameStateManager>().joinState = OnlineScreens.JoinScene("Join");
        }

        /// <summary>The mode's online room prefab and its online managers package (served as its bundle).</summary>
        public static void Add<T>(string name, params Type[] extraComponents) where T : MatchMode
        {
            var modeAssets = GameData.Asset<GameModeAssets>(name);
            modeAssets.onlineRoom = SceneContent.Prefab(name + "OnlineRoom", typeof(GameRoom), typeof(PhotonGameRoom));

            var components = new Type[]
            {
                typeof(MatchManager), typeof(PhotonMatchManager), typeof(GameTimer), typeof(T),
            };
            var shared = new Type[]
            {
                typeof(CharacterSetup), typeof(CharacterManager), typeof(PhotonCharacterManager), typeof(PhotonActorManager),
                typeof(CustomParamsManager), typeof(PhotonCustomParamsManager), typeof(AwardsManager), typeof(PhotonAwardsManager),
                typeof(ScoreCalculator), typeof(PhotonScoreManager), typeof(LevelUpManager),
                typeof(EventsManager), typeof(TargetManager),
            };
            Modes.Package(modeAssets.onlineManagers.asset, components, extraComponents, shared);
            // Its match's menu manager (the local match's too) holds the room's screens, as its lobby's does.
            OnlineScreens.AddToLobby(GameData.Asset<MatchAssets>("MatchAssets_" + name).hudManager
                .GetComponent<UI.MenuManager>());
        }
    }
}
