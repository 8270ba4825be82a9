using TalviNix.Assets;
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// Boss vs Vikings (data/mode_bossvsvikings.json, data/components_bossvsvikings.json): the local room, the managers
    /// package with the mode and its loot policy, the lobby, and for each arena of the game's scene list its game map
    /// (the map manager and the spawn points of each faction) and its host map (empty).
    /// </summary>
    public static class BossVsVikings
    {
        public const string Name = "BossVsVikings";

        public static void Register()
        {
            var mode = Modes.Add<BossVsVikingsMode>(Name, typeof(LocalGameRoom), typeof(LootPolicy));
            Modes.Lobby(Modes.LobbyMap(mode), typeof(LobbyMenuManager)).Register();
            _MatchAssets(GameData.Asset<MatchAssets>(mode.assets.asset.name));

            for (int i = 0; i < Modes.GameScenes.Count; i++)
            {
                _GameMap(mode.gameMapPrefix + i).Register();
                new SceneContent(mode.hostMapPrefix + i).Register();
            }
        }

        /// <summary>
        /// What INIT and END make from the match assets: the camera rig (a game camera), the effects manager, the heroes'
        /// and boss's victory cinematics (a cutscene with its camera and camera animator, no curtain), and the match's
        /// prefabs (registered at INIT).
        /// </summary>
        private static void _MatchAssets(MatchAssets assets)
        {
            GameObject rig = SceneContent.Prefab("CameraRig");
            SceneContent.Child(rig, "GameCamera", typeof(Camera), typeof(GameCamera));
            assets.cameraRig = Modes.PlatformAsset(rig);
            assets.fxManager = SceneContent.Prefab("FxManager", typeof(GameFxManager));
            assets.heroCinematic = Modes.PlatformAsset(_Cinematic("HeroesWinCinematic"));
            assets.bossCinematic = Modes.PlatformAsset(_Cinematic("BossWinCinematic"));
            assets.manifests.list = new AssetManifest[] { Modes.MatchPrefabs() };
        }

        private static GameObject _Cinematic(string name)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(EndGameCutscene_Generic));
            var cutscene = prefab.GetComponent<EndGameCutscene_Generic>();
            cutscene.courtainDuration = 0f;
            cutscene.mainParent = SceneContent.Child(prefab, "Main");
            cutscene.cam = SceneContent.Child(cutscene.mainParent, "Camera", typeof(Camera)).GetComponent<Camera>();
            cutscene.camAnim = SceneContent.Child(cutscene.mainParent, "CameraAnimation", typeof(Animator)).GetComponent<Animator>();
            return prefab;
        }

        /// <summary>The arena's game map: its map manager and one spawn point per slot of each faction.</summary>
        private static SceneContent _GameMap(string sceneName)
        {
            var scene = new SceneContent(sceneName);
            scene.Add("MapManager", typeof(MapManager));
            for (int i = 0; i < 4; i++)
            {
                var hero = scene.Add("HeroSpawn" + i, typeof(SpawnPoint));
                hero.GetComponent<SpawnPoint>().playerType = PlayerFaction.HERO;
                hero.transform.position = new Vector3(i * 3f - 4.5f, 0f, -10f);
            }
            var boss = scene.Add("BossSpawn", typeof(SpawnPoint));
            boss.GetComponent<SpawnPoint>().playerType = PlayerFaction.BOSS;
            boss.transform.position = new Vector3(0f, 0f, 10f);
            return scene;
        }
    }
}
