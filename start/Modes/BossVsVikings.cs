using TalviNix.Assets;
using TalviNix.Inventory;

namespace TalviNix.Start
{
    /// <summary>
    /// Boss vs Vikings (data/mode_bossvsvikings.json, data/components_bossvsvikings.json): the local room, the managers
    /// package with the mode and its loot policy, the lobby, and for each arena of the game's scene list its game map
    /// (the map manager, a spawn point for each hero slot and one for the boss) and its host map (empty).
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
                Modes.GameMap(mode.gameMapPrefix + i, 4, 1).Register();
                new SceneContent(mode.hostMapPrefix + i).Register();
            }
            CustomGame.Register(mode);
        }

        /// <summary>
        /// What INIT and END make from the match assets: the camera rig, the effects manager, the heroes' and boss's
        /// victory cinematics, and the match's prefabs (registered at INIT).
        /// </summary>
        private static void _MatchAssets(MatchAssets assets)
        {
            assets.cameraRig = Modes.PlatformAsset(Modes.CameraRig());
            assets.fxManager = SceneContent.Prefab("FxManager", typeof(GameFxManager));
            assets.heroCinematic = Modes.PlatformAsset(Modes.Cinematic("HeroesWinCinematic"));
            assets.bossCinematic = Modes.PlatformAsset(Modes.Cinematic("BossWinCinematic"));
            assets.manifests.list = new AssetManifest[] { Modes.MatchPrefabs() };
        }
    }
}
