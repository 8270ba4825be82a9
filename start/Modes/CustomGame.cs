using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The custom Boss vs Vikings game (the mode item with "custom": true in data/mode_bossvsvikings.json): the lobby
    /// scene the mode loads for a custom match (its customGameLobbyMap). Its menu manager is the custom lobby's, with
    /// the lobby menu's player slots (one boss, four vikings: the manager makes a custom parameter container for
    /// each), the slots' lock icons, and the menus it opens: the custom game menu (its AI tab with the bots' level
    /// sliders; the buttons CustomGameApply and CustomGameBack close it, which lets the lobby fill its slots with
    /// bots and enter SETUP) and the loading screen the match's LOAD fades in. The lobby menu itself is the lobby's
    /// (see Modes.Lobby): here it only holds the slots the manager reads.
    /// </summary>
    public static class CustomGame
    {
        public static void Register(BossVsVikingsMode mode)
        {
            var scene = new SceneContent(mode.customGameLobbyMap);
            GameObject managerObject = scene.Add("LobbyMenuManager", typeof(LobbyCustomMenuManager));
            var manager = managerObject.GetComponent<LobbyCustomMenuManager>();

            GameObject lobbyMenu = SceneContent.Child(managerObject, "LobbySlots", typeof(LobbyMenu));
            lobbyMenu.SetActive(false);
            var slots = new LobbyPlayerSlot[5];
            slots[0] = SceneContent.Child(lobbyMenu, "BossSlot", typeof(LobbyBossPlayerSlot)).GetComponent<LobbyPlayerSlot>();
            for (int i = 1; i < slots.Length; i++)
                slots[i] = SceneContent.Child(lobbyMenu, "HeroSlot" + i, typeof(LobbyHeroPlayerSlot)).GetComponent<LobbyPlayerSlot>();
            for (int i = 0; i < slots.Length; i++) slots[i].slotId = i;
            manager.lobbyMenu = lobbyMenu.GetComponent<LobbyMenu>();
            manager.lobbyMenu.playerSlots = slots;

            GameObject locks = SceneContent.Child(managerObject, "LobbyLocks", typeof(LobbyLocksManager));
            var locksManager = locks.GetComponent<LobbyLocksManager>();
            locksManager.bossLockObject = SceneContent.Child(locks, "BossLock");
            locksManager.heroLocksObject = new GameObject[slots.Length - 1];
            for (int i = 0; i < locksManager.heroLocksObject.Length; i++)
                locksManager.heroLocksObject[i] = SceneContent.Child(locks, "HeroLock" + (i + 1));
            manager.locksManager = locksManager;

            manager.menus.Add(_CustomGameMenu());
            manager.menus.Add(Modes.LoadingScreen());
            scene.Register();
        }

        /// <summary>The custom game menu: its AI tab and its apply and back buttons.</summary>
        private static CustomGameMenu _CustomGameMenu()
        {
            GameObject prefab = SceneContent.Prefab("CustomGameMenu", typeof(Canvas), typeof(CustomGameMenu));
            var menu = prefab.GetComponent<CustomGameMenu>();

            GameObject tabObject = SceneContent.Child(prefab, "AITab", typeof(CustomGameTab_AI));
            var tab = tabObject.GetComponent<CustomGameTab_AI>();
            tab.highlightRoot = SceneContent.Child(tabObject, "Highlight");
            tab.displayPanel = SceneContent.Child(tabObject, "Panel");
            tab.bossAiLevel = SceneContent.Child(tab.displayPanel, "BossAiLevel", typeof(Slider)).GetComponent<Slider>();
            tab.vikingAiLevel = SceneContent.Child(tab.displayPanel, "VikingAiLevel", typeof(Slider)).GetComponent<Slider>();
            menu.tabs = new System.Collections.Generic.List<CustomGameMenuTab> { tab };

            UnityEventTools.AddPersistentListener(SceneContent.Child(prefab, "CustomGameApply", typeof(Image), typeof(Button)).GetComponent<Button>().onClick, menu.OnSubmit);
            UnityEventTools.AddPersistentListener(SceneContent.Child(prefab, "CustomGameBack", typeof(Image), typeof(Button)).GetComponent<Button>().onClick, menu.OnBackPressed);
            return menu;
        }
    }
}
