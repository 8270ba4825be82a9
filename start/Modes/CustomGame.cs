using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The custom Boss vs Vikings game (the mode item with "custom": true in data/mode_bossvsvikings.json): the lobby
    /// scene the mode loads for a custom match (its customGameLobbyMap). It holds the lobby's screens as the Boss vs
    /// Vikings lobby does (Modes.Lobby: the lobby menu, whose player slots, one boss and four vikings, the manager makes
    /// a custom parameter container for, the vote, bots, awards, pause and settings), under the custom lobby's menu
    /// manager, with the slots' lock icons and the custom game menu it opens first (its tabs: the bots' levels, the
    /// boss's and the vikings' settings; the buttons CustomGameApply and CustomGameBack close it, which shows the lobby,
    /// fills its slots with bots and enters SETUP).
    /// </summary>
    public static class CustomGame
    {
        public static void Register(BossVsVikingsMode mode)
        {
            SceneContent scene = Modes.Lobby(mode.customGameLobbyMap, typeof(LobbyCustomMenuManager), GameData.Asset<GameModeInfo>("Item_BossVsVikingsCustom"));
            GameObject managerObject = scene.Objects.Find(o => o.GetComponent<LobbyCustomMenuManager>() != null);
            var manager = managerObject.GetComponent<LobbyCustomMenuManager>();
            manager.lobbyMenu = scene.Objects.Find(o => o.name == "LobbyScreens").GetComponentInChildren<LobbyMenu>(true);

            GameObject locks = SceneContent.Child(managerObject, "LobbyLocks", typeof(LobbyLocksManager));
            var locksManager = locks.GetComponent<LobbyLocksManager>();
            locksManager.bossLockObject = SceneContent.Child(locks, "BossLock");
            locksManager.heroLocksObject = new GameObject[manager.lobbyMenu.playerSlots.Length - 1];
            for (int i = 0; i < locksManager.heroLocksObject.Length; i++)
                locksManager.heroLocksObject[i] = SceneContent.Child(locks, "HeroLock" + (i + 1));
            manager.locksManager = locksManager;

            manager.menus.Add(_CustomGameMenu());
            scene.Register();
        }

        /// <summary>
        /// The custom game menu: its tabs (AI, the boss's settings, the vikings' settings), each a button that selects it
        /// and a panel its selection shows, PreviousTab and NextTab, and its apply and back buttons.
        /// </summary>
        private static CustomGameMenu _CustomGameMenu()
        {
            var menu = Screens.Menu<CustomGameMenu>(out GameObject prefab);

            var ai = _Tab<CustomGameTab_AI>(prefab, "AITab");
            ai.bossAiLevel = SceneContent.Child(ai.displayPanel, "BossAiLevel", typeof(Slider)).GetComponent<Slider>();
            ai.vikingAiLevel = SceneContent.Child(ai.displayPanel, "VikingAiLevel", typeof(Slider)).GetComponent<Slider>();

            // The boss's and the vikings' sliders: a ratio of each parameter's original value, the boss's upgrade ratio,
            // the vikings' lives and ability cooldown in their own units.
            var boss = _Tab<CustomGameTab_BossSettings>(prefab, "BossTab");
            boss.upgradeRatioSlider = _Slider(boss.displayPanel, "BossUpgradeRatio", 0f, 1f, out boss.upgradeRatioText);
            boss.gadgetCdSlider = _Slider(boss.displayPanel, "BossGadgetCooldown", 0.1f, 3f, out boss.gadgetText);
            boss.rageAmmountSlider = _Slider(boss.displayPanel, "BossRage", 0.1f, 3f, out boss.rageText);
            boss.hitPointsSlider = _Slider(boss.displayPanel, "BossHitPoints", 0.1f, 3f, out boss.hitPoints);

            var viking = _Tab<CustomGameTab_VikingSettings>(prefab, "VikingTab");
            viking.lifepoolSlider = _Slider(viking.displayPanel, "VikingLives", 0f, 50f, out viking.lifepoolText);
            viking.lifepoolSlider.wholeNumbers = true;
            viking.abilityCdSlider = _Slider(viking.displayPanel, "VikingAbilityCooldown", 1f, 120f, out viking.abilityText);
            viking.rageBuildupSlider = _Slider(viking.displayPanel, "VikingRage", 0.1f, 3f, out viking.rageText);
            viking.hitpointsSlider = _Slider(viking.displayPanel, "VikingHitPoints", 0.1f, 3f, out viking.hitPoints);

            menu.tabs = new System.Collections.Generic.List<CustomGameMenuTab> { ai, boss, viking };
            Screens.Button(prefab, "PreviousTab", menu.OnChangeTab, -1);
            Screens.Button(prefab, "NextTab", menu.OnChangeTab, 1);

            Screens.Button(prefab, "CustomGameApply", menu.OnSubmit);
            Screens.Back(menu, "CustomGameBack");
            return menu;
        }

        /// <summary>A tab: the button that selects it (named after it), its highlight and its panel.</summary>
        private static T _Tab<T>(GameObject menu, string name) where T : CustomGameMenuTab
        {
            var tab = SceneContent.Child(menu, name, typeof(T)).GetComponent<T>();
            tab.highlightRoot = SceneContent.Child(tab.gameObject, "Highlight");
            tab.displayPanel = SceneContent.Child(tab.gameObject, "Panel");
            Screens.Button(tab.gameObject, name, tab.OnMouseSelect);
            return tab;
        }

        /// <summary>A slider of that range, with the text that shows its value (Value, under it).</summary>
        private static Slider _Slider(GameObject panel, string name, float min, float max, out Text value)
        {
            var slider = SceneContent.Child(panel, name, typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = max;
            slider.minValue = min;
            value = SceneContent.Child(slider.gameObject, "Value", typeof(Text)).GetComponent<Text>();
            return slider;
        }
    }
}
