using TalviNix.Assets;
using TalviNix.Inventory;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// Survival (data/mode_survival.json, data/components_survival.json): the single-player room (it launches the mode
    /// with no lobby map), the managers package with the mode, its character collection and loot policy, the match
    /// assets' prefabs (the game camera rig, the character selection rig, the win and loss loading screen contents and
    /// the survival menu manager with its menus, which INIT makes), and for each map of the mode's list its scene.
    /// </summary>
    public static class Survival
    {
        public const string Name = "Survival";

        public static void Register()
        {
            var mode = Modes.Add<SurvivalMode>(Name, typeof(SinglePlayerGameRoom), typeof(LootPolicy), typeof(CharacterCollection));

            var assets = GameData.Asset<SurvivalMatchAssets>(mode.assets.asset.name);
            assets.hudManager = _MenuManager();
            assets.cameraRig.@object = SceneContent.Prefab("SurvivalCameraRig", typeof(Camera));
            assets.alternateCameraRig.@object = SceneContent.Prefab("SurvivalCharacterSelectionRig", typeof(Camera));
            assets.heroCinematic.@object = SceneContent.Prefab("SurvivalWinContent", typeof(LoadingScreenContent));
            assets.bossCinematic.@object = SceneContent.Prefab("SurvivalLossContent", typeof(LoadingScreenContent));

            GameMapList maps = GameData.Asset<GameMapList>("Maps_" + Name);
            for (int i = 0; i < maps.Length; i++) _Map(maps[i].name, mode).Register();
        }

        /// <summary>
        /// The map: its map manager with the transforms the mode looks up by name (the character selection rig's root,
        /// the obstacles' parent) and the attachment it puts on the player, and a hero spawn point.
        /// </summary>
        private static SceneContent _Map(string sceneName, SurvivalMode mode)
        {
            var scene = new SceneContent(sceneName);
            GameObject map = scene.Add("MapManager", typeof(MapManager), typeof(TransformsCollection));
            map.GetComponent<MapManager>().attachment = SceneContent.Child(map, "PlayerAttachment", typeof(PlayerAttachment)).GetComponent<PlayerAttachment>();
            map.GetComponent<TransformsCollection>().taggedTransforms = new[]
            {
                _Tagged(map, mode.chrSelectionRootName), _Tagged(map, mode.mapObstaclesParentTransformName),
            };

            var hero = scene.Add("HeroSpawn", typeof(SpawnPoint));
            hero.GetComponent<SpawnPoint>().playerType = PlayerFaction.HERO;
            return scene;
        }

        private static TransformsCollection.TaggedTransform _Tagged(GameObject parent, string key)
            => new TransformsCollection.TaggedTransform { key = key, transform = SceneContent.Child(parent, key).transform };

        /// <summary>
        /// The match's menu manager (the match assets' HUD manager): the loading screen, the HUD, the survival lobby,
        /// the survival report and the pause menu.
        /// </summary>
        private static GameObject _MenuManager()
        {
            GameObject prefab = SceneContent.Prefab("SurvivalMenuManager", typeof(SurvivalMenuManager));
            var manager = prefab.GetComponent<SurvivalMenuManager>();
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(SceneContent.Prefab("GameHUD", typeof(Canvas), typeof(GameHUD)).GetComponent<GameHUD>());
            manager.menus.Add(_ReportMenu());
            manager.menus.Add(SceneContent.Prefab("MatchPauseMenu", typeof(Canvas), typeof(MatchPauseMenu)).GetComponent<MatchPauseMenu>());
            return prefab;
        }

        /// <summary>
        /// The survival report: the win and loss panels and title, the stats feed and the items feed with their entry
        /// prefabs (inactive children the menu copies), the protagonist's name text and the display its model is shown
        /// in.
        /// </summary>
        private static SurvivalReportMenu _ReportMenu()
        {
            GameObject prefab = SceneContent.Prefab("SurvivalReportMenu", typeof(Canvas), typeof(SurvivalReportMenu));
            var menu = prefab.GetComponent<SurvivalReportMenu>();
            menu.panelWin = SceneContent.Child(prefab, "PanelWin");
            menu.panelLoss = SceneContent.Child(prefab, "PanelLoss");
            menu.menuTitle = SceneContent.Child(prefab, "Title", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            menu.avatarText = SceneContent.Child(prefab, "AvatarName", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            menu.feedParent = (RectTransform)SceneContent.Child(prefab, "Feed").transform;
            menu.reportEntryPrefab = _FeedEntry(menu.feedParent.gameObject);
            menu.feedItemsParent = (RectTransform)SceneContent.Child(prefab, "FeedItems").transform;
            menu.reportEntryItemsPrefab = _FeedEntry(menu.feedItemsParent.gameObject);
            menu.levelUpIcons = new WidgetLevelUpHUD.PreconfiguredIcon[0];

            GameObject display = SceneContent.Prefab("SurvivalReportDisplay", typeof(GeometryDisplay));
            display.GetComponent<GeometryDisplay>().geometryRoot = SceneContent.Child(display, "GeometryRoot").transform;
            display.GetComponent<GeometryDisplay>().geometryCamera = SceneContent.Child(display, "Camera", typeof(Camera)).GetComponent<Camera>();
            menu.displayPrefab = display;
            menu.modelRootPos = SceneContent.Child(prefab, "ModelRoot").transform;
            return menu;
        }

        /// <summary>A report line: its name, value and number texts, its icon, its animator; it stays shown.</summary>
        private static KillFeedEntry _FeedEntry(GameObject parent)
        {
            GameObject go = SceneContent.Child(parent, "Entry", typeof(CanvasGroup), typeof(KillFeedEntry));
            var entry = go.GetComponent<KillFeedEntry>();
            entry.playerName = SceneContent.Child(go, "Name", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            entry.killerName = SceneContent.Child(go, "Value", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            entry.extraNumber = SceneContent.Child(go, "Number", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            entry.killSprite = SceneContent.Child(go, "Icon", typeof(Image)).GetComponent<Image>();
            entry.animator = SceneContent.Child(go, "Animator", typeof(TweenAnimator)).GetComponent<TweenAnimator>();
            entry.cvsGroup = go.GetComponent<CanvasGroup>();
            entry.fadeOutCurve = AnimationCurve.Constant(0f, 1f, 1f);
            entry.selfDestruct = false;
            return entry;
        }
    }
}
