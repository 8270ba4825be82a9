using System;
using System.Linq;
using System.Reflection;
using TalviNix.Assets;
using TalviNix.CustomParameters;
using TalviNix.Inventory;
using TalviNix.LevelUp;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The game's local modes, as the main menu's play menu selects them (its button NAME for the item "Item_NAME").
    /// Each mode has:
    /// - data/mode_NAME.json: its GameModeInfo item (ids 400-499; listed in the file's ItemInfoList and owned by every
    ///   player through the file's "Preowned_" table), its GameModeAssets (named NAME: the local managers package's
    ///   bundle and asset name), its GameParameters (naming the shared characters, weapons, modifiers and minions it
    ///   uses), GameModeParameters, map list and MatchAssets;
    /// - data/components_NAME.json: the fields of its MatchMode component (parameters, match assets package, lobby map,
    ///   game and host map prefixes, map list);
    /// - a class here (see BossVsVikings.cs) whose Register builds what the game holds as prefabs and scenes: the local
    ///   room and managers package (Add), the match assets' prefabs, the lobby scene (Lobby) and the map scenes.
    /// To add a mode: write its two data files and its class, and call its Register from Register below. Shared by all
    /// modes: data/modes.json (the arenas and their cards, the level-up condition, awards and scores), data/avatars.json
    /// (the characters, built by Avatars.cs) and the packages' common components in components.json.
    /// </summary>
    public static class Modes
    {
        /// <summary>Makes every mode's prefabs, bundles and scenes known to the engine.</summary>
        public static void Register()
        {
            Avatars.Register();
            BossVsVikings.Register();
            VikingsVsVikings.Register();
            BossVsVikingsIntro.Register();
            Survival.Register();
            Tutorial.Register();
            Online.Register();
        }

        /// <summary>
        /// The mode's local room prefab (the room manager of that type with its GameRoom and the custom parameters'
        /// managers, which take the slots the room configures when the mode is selected) and its managers package,
        /// as its GameModeAssets (named as the mode) gives them: one object holding the match manager, the mode, the
        /// timer, the match's events and targeting, and the local character, actor, awards, score and level-up
        /// managers (they find one another on that object). The package is served as its bundle; the
        /// mode's match assets too. Returns the package's mode component.
        /// </summary>
        public static T Add<T>(string name, Type roomType, params Type[] extraComponents) where T : MatchMode
        {
            var modeAssets = GameData.Asset<GameModeAssets>(name);
            modeAssets.localRoom = SceneContent.Prefab(name + "LocalRoom", typeof(GameRoom), roomType,
                typeof(CustomParamsManager), typeof(LocalCustomParamsManager));

            var components = new Type[]
            {
                typeof(MatchManager), typeof(LocalMatchManager), typeof(GameTimer), typeof(T),
            };
            var shared = new Type[]
            {
                typeof(CharacterSetup), typeof(CharacterManager), typeof(LocalCharacterManager), typeof(LocalActorManager),
                typeof(AwardsManager_Local),
                typeof(ScoreCalculator), typeof(ScoreManager_Local), typeof(LevelUpManager),
                // Last: the others reach the match's events and targeting from their Start until they are destroyed.
                typeof(EventsManager), typeof(TargetManager),
            };
            GameObject package = Package(modeAssets.localManagers.asset, components, extraComponents, shared);

            var mode = package.GetComponent<T>();
            Bundles.Add(mode.assets.asset.package, GameData.Asset<MatchAssets>(mode.assets.asset.name));
            return mode;
        }

        /// <summary>A managers package: one object holding these components in this order, served as its bundle.</summary>
        public static GameObject Package(PackedAssetName name, params Type[][] components)
        {
            GameObject package = SceneContent.Prefab(name.name, components.SelectMany(c => c).ToArray());
            Bundles.Add(name.package, package);
            return package;
        }

        /// <summary>An arena's game map: its map manager and the spawn points of each faction.</summary>
        public static SceneContent GameMap(string sceneName, int heroSpawns, int bossSpawns)
        {
            var scene = new SceneContent(sceneName);
            scene.Add("MapManager", typeof(MapManager));
            for (int i = 0; i < heroSpawns; i++)
            {
                var hero = scene.Add("HeroSpawn" + i, typeof(SpawnPoint));
                hero.GetComponent<SpawnPoint>().playerType = PlayerFaction.HERO;
                hero.transform.position = new Vector3(i * 3f - 4.5f, 0f, -10f);
            }
            for (int i = 0; i < bossSpawns; i++)
            {
                var boss = scene.Add("BossSpawn" + i, typeof(SpawnPoint));
                boss.GetComponent<SpawnPoint>().playerType = PlayerFaction.BOSS;
                boss.transform.position = new Vector3(i * 6f, 0f, 10f);
            }
            return scene;
        }

        /// <summary>The match's camera rig: a game camera.</summary>
        public static GameObject CameraRig()
        {
            GameObject rig = SceneContent.Prefab("CameraRig");
            SceneContent.Child(rig, "GameCamera", typeof(Camera), typeof(GameCamera));
            return rig;
        }

        /// <summary>
        /// An end of match cinematic: the cutscene (of that kind, by default the generic one) with its camera and camera
        /// animator, no curtain.
        /// </summary>
        public static GameObject Cinematic(string name, Type cutsceneType = null)
        {
            GameObject prefab = SceneContent.Prefab(name, cutsceneType ?? typeof(EndGameCutscene_Generic));
            var cutscene = prefab.GetComponent<EndGameCutscene>();
            cutscene.courtainDuration = 0f;
            cutscene.mainParent = SceneContent.Child(prefab, "Main");
            cutscene.cam = SceneContent.Child(cutscene.mainParent, "Camera", typeof(Camera)).GetComponent<Camera>();
            cutscene.camAnim = SceneContent.Child(cutscene.mainParent, "CameraAnimation", typeof(Animator)).GetComponent<Animator>();
            return prefab;
        }

        /// <summary>The prefabs every match registers: the level-up modifier (data/modes.json) and its effect.</summary>
        public static PrefabsManifest MatchPrefabs()
        {
            var manifest = ScriptableObject.CreateInstance<PrefabsManifest>();
            manifest.name = "MatchPrefabs";
            manifest.prefabs = new[]
            {
                SceneContent.Prefab("LevelUpModifier", typeof(Modifier)),
                SceneContent.Prefab("LevelUpModifierEffect", typeof(ModifierEffect)),
            };
            return manifest;
        }

        /// <summary>A platform asset holding that object.</summary>
        public static PlatformAsset PlatformAsset(UnityEngine.Object target)
        {
            var asset = ScriptableObject.CreateInstance<PlatformAsset>();
            asset.name = target.name;
            asset.@object = target;
            return asset;
        }

        /// <summary>The arenas (the boot scene's SceneManager lists them): a mode's maps are its prefixes and their index.</summary>
        public static System.Collections.Generic.List<string> GameScenes
            => GameHost.Boot.Objects.Find(o => o.GetComponent<SceneManager>() != null).GetComponent<SceneManager>().gameScenes;

        /// <summary>The mode's lobby map name, as its data gives it.</summary>
        public static string LobbyMap(MatchMode mode)
            => (string)typeof(MatchMode).GetField("lobbyMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mode);

        /// <summary>
        /// The lobby scene: its menu manager, with the menus it opens (the loading screen that the match's LOAD fades
        /// in), and the lobby's screens for the room slots of the mode (LobbyScreens.cs).
        /// </summary>
        public static SceneContent Lobby(string sceneName, Type menuManagerType, GameModeInfo info)
        {
            var scene = new SceneContent(sceneName);
            var manager = (MenuManager)scene.Add("LobbyMenuManager", menuManagerType).GetComponent(menuManagerType);
            OnlineScreens.AddToLobby(manager);
            manager.menus.Add(LoadingScreen());
            LobbyScreens.Add(scene, manager, info);
            return scene;
        }

        /// <summary>The loading screen menu: a canvas group faded in and out, its image and text.</summary>
        public static LoadingScreenMenu LoadingScreen()
        {
            var menu = Screens.Menu<LoadingScreenMenu>(out GameObject prefab);
            menu.image = SceneContent.Child(prefab, "Image", typeof(Image)).GetComponent<Image>();
            menu.text = SceneContent.Child(prefab, "Text", typeof(Text)).GetComponent<Text>();
            return menu;
        }
    }
}
