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
    /// manager, with the slots' lock icons and the custom game menu it opens first (its AI tab with the bots' level
    /// sliders; the buttons CustomGameApply and CustomGameBack close it, which shows the lobby, fills its slots with
    /// bots and enters SETUP).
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

        /// <summary>The custom game menu: its AI tab and its apply and back buttons.</summary>
        private static CustomGameMenu _CustomGameMenu()
        {
            var menu = Screens.Menu<CustomGameMenu>(out GameObject prefab);

            GameObject tabObject = SceneContent.Child(prefab, "AITab", typeof(CustomGameTab_AI));
            var tab = tabObject.GetComponent<CustomGameTab_AI>();
            tab.highlightRoot = SceneContent.Child(tabObject, "Highlight");
            tab.displayPanel = SceneContent.Child(tabObject, "Panel");
            tab.bossAiLevel = SceneContent.Child(tab.displayPanel, "BossAiLevel", typeof(Slider)).GetComponent<Slider>();
            tab.vikingAiLevel = SceneContent.Child(tab.displayPanel, "VikingAiLevel", typeof(Slider)).GetComponent<Slider>();
            menu.tabs = new System.Collections.Generic.List<CustomGameMenuTab> { tab };

            Screens.Button(prefab, "CustomGameApply", menu.OnSubmit);
            Screens.Back(menu, "CustomGameBack");
            return menu;
        }
    }
}
