using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// Vikings vs Vikings (data/mode_vikingsvsvikings.json, data/components_vikingsvsvikings.json): the local room (two
    /// teams of vikings), the managers package with the mode, its loot policy and the match-level events and their
    /// announcer (as Boss vs Vikings'), the lobby, the match assets, and for each arena of the game's scene list its game
    /// map (the map manager and the vikings' spawn points, one side for each team: the mode sorts them by x) and its host
    /// map (empty).
    /// </summary>
    public static class VikingsVsVikings
    {
        public const string Name = "VikingsVsVikings";

        public static void Register()
        {
            var mode = Modes.Add<VikingsVsVikingsMode>(Name, typeof(LocalGameRoom), typeof(LootPolicy), typeof(GameEvents),
                typeof(GameEventsAnnouncer));
            Modes.Lobby(Modes.LobbyMap(mode), typeof(LobbyMenuManager), GameData.Asset<GameModeInfo>("Item_" + Name)).Register();
            _MatchAssets(GameData.Asset<MatchAssets>(mode.assets.asset.name));

            for (int i = 0; i < Modes.GameScenes.Count; i++)
            {
                _GameMap(mode.gameMapPrefix + i).Register();
                new SceneContent(mode.hostMapPrefix + i).Register();
            }
        }

        /// <summary>
        /// What INIT and END make from the match assets: those of Boss vs Vikings' arenas (the camera rig, the effects
        /// manager, the victory cinematic and the match's prefabs), and the menu manager INIT makes (the versus HUD, the
        /// pause menu and its help, the end cutscene's banners).
        /// </summary>
        private static void _MatchAssets(MatchAssets assets)
        {
            var arenaAssets = GameData.Asset<MatchAssets>("MatchAssets_" + BossVsVikings.Name);
            assets.cameraRig = arenaAssets.cameraRig;
            assets.fxManager = arenaAssets.fxManager;
            assets.heroCinematic = arenaAssets.heroCinematic;
            assets.manifests = arenaAssets.manifests;
            // Back leaves the cutscene's banners on view (no back in their code), as it leaves the awards.
            var cutscene = Screens.Menu<UI.CutsceneHUD_Menu>();
            var versus = Screens.Menu<UI.CutsceneHUD_MenuVersus>();
            cutscene.closeOnBack = versus.closeOnBack = false;
            assets.hudManager = Hud.MenuManager("VikingsVsVikingsMenuManager", Hud.VikingsVsVikings(), PauseMenus.Match(), PauseMenus.Help(),
                cutscene, versus);
        }

        /// <summary>The arena's game map: its map manager, two viking spawn points on each side and the end cinematics' helpers.</summary>
        private static SceneContent _GameMap(string sceneName)
        {
            var scene = new SceneContent(sceneName);
            scene.Add("MapManager", typeof(MapManager));
            float[] xs = { -9f, -6f, 6f, 9f };
            for (int i = 0; i < xs.Length; i++)
            {
                var hero = scene.Add("HeroSpawn" + i, typeof(SpawnPoint));
                hero.GetComponent<SpawnPoint>().playerType = PlayerFaction.HERO;
                hero.transform.position = new Vector3(xs[i], 0f, 0f);
            }
            // The end cinematics' helpers (their set, the heroes' stand-in, the boss the cinematic shows with none in the match).
            Screens.Fill(scene.Add("HeroWinCutscene", typeof(Utils.Cutscene_HeroWinHelper)).GetComponent<Utils.Cutscene_HeroWinHelper>());
            Screens.Fill(scene.Add("BossWinCutscene", typeof(Utils.Cutscene_BossWinHelper)).GetComponent<Utils.Cutscene_BossWinHelper>());
            OnlineScreens.AddToMap(scene);
            return scene;
        }
    }
}
