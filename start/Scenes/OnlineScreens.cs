using System.Linq;
using TalviNix.Inventory;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The prefabs of the online screens, with the fields their code dereferences and a button for each of their handlers
    /// (wired as the prefab's author wires it: a persistent listener, which Instantiate copies onto the copy). The main
    /// menu's manager makes the match list (a create button for each online versus mode, its pages, region, privacy,
    /// back, and the entry prefabs of real and mimic sessions, each with its join button), the quick match (a button
    /// for each option of modes) and the network disconnect notice; the lobby's, the arena maps' and the match's
    /// managers make the room events panel and the notice too; the join scene of an invite holds the join screen. The
    /// region codes are data/menus.json's, the mimics' data is data/mimics.json.
    /// </summary>
    public static class OnlineScreens
    {
        /// <summary>The online screens of the main menu, and its online and quick match buttons if it has none.</summary>
        public static void AddToMenu(MenuManager manager)
        {
            MainMenu main = manager.menus.OfType<MainMenu>().First();
            if (main.GetComponentsInChildren<Button>(true).All(b => b.name != "Online"))
                Screens.Button(main.upperButtonsGroup, "Online", main.PlayOnline);
            if (main.GetComponentsInChildren<Button>(true).All(b => b.name != "QuickMatch"))
                Screens.Button(main.upperButtonsGroup, "QuickMatch", main.PlayQuickMatch);

            manager.menus.Add(MatchListMenu());
            manager.menus.Add(QuickMatchMenu());
            manager.menus.Add(NetworkDisconnectMenu());
        }

        /// <summary>The online screens of a lobby or match: the room's join and leave events, and the disconnect notice.</summary>
        public static void AddToLobby(MenuManager manager)
        {
            manager.menus.Add(RoomEventsPanel());
            manager.menus.Add(NetworkDisconnectMenu());
        }

        /// <summary>
        /// An arena's game map, the scene a match's LOAD loads first (its load unloads the lobby): until INIT makes the
        /// match's menu manager, its own holds the room's screens, as the lobby's and the match's do.
        /// </summary>
        public static void AddToMap(SceneContent map)
            => AddToLobby(map.Add("MapMenuManager", typeof(MenuManager)).GetComponent<MenuManager>());

        /// <summary>The online items of the data (the modes a match list or quick match creates), in the files' order.</summary>
        private static GameModeInfo[] _OnlineModes => GameData.All<GameModeInfo>().Where(i => i.online).ToArray();

        private static string _ModeName(GameModeInfo info) => info.name.Replace("Item_", "").Replace("Online", "");

        public static MatchListMenu MatchListMenu()
        {
            var menu = Screens.Menu<MatchListMenu>(out GameObject prefab);
            menu.parentPanel = SceneContent.Child(prefab, "Panel");
            menu.hostingPanel = SceneContent.Child(menu.parentPanel, "Hosting");
            GameModeInfo[] modes = _OnlineModes;
            menu.modeButtons = new MatchListMenu.ModeButton[modes.Length];
            for (int i = 0; i < modes.Length; i++)
            {
                menu.modeButtons[i] = new MatchListMenu.ModeButton
                {
                    button = Screens.Button(menu.hostingPanel, "Create" + _ModeName(modes[i]), menu.OnCreateGame, i).gameObject,
                    modeInfo = modes[i],
                };
            }
            menu.lockedImage = Screens.Button(menu.hostingPanel, "Privacy", menu.OnPrivacyToggle).GetComponent<Image>();
            Screens.Button(menu.hostingPanel, "PrivacyKey", menu.OnPrivacySettings);

            menu.joiningPanel = SceneContent.Child(menu.parentPanel, "Joining");
            menu.matchList = SceneContent.Child(menu.joiningPanel, "Matches");
            menu.navigationRoot = SceneContent.Child(menu.joiningPanel, "Navigation");
            menu.prev = Screens.Button(menu.navigationRoot, "PrevPage", menu.PrevPage).gameObject;
            menu.next = Screens.Button(menu.navigationRoot, "NextPage", menu.NextPage).gameObject;
            menu.pages = Screens.Text(menu.navigationRoot, "Pages");
            menu.codesConfig = GameData.Asset<RegionCodesConfig>("RegionCodes");
            menu.regionButtonText = Screens.Text(Screens.Button(menu.parentPanel, "Region", menu.OnOpenRegionMenu).gameObject, "Label");

            menu.lookingForServerPanel = SceneContent.Child(prefab, "LookingForServer");
            menu.hostingAnim = SceneContent.Child(prefab, "HostingAnimation");
            menu.connecting = SceneContent.Child(prefab, "Connecting");
            menu.connectingHost = Screens.Text(menu.connecting, "Host");
            menu.connectFailed = SceneContent.Child(prefab, "ConnectFailed");
            Screens.Text(menu.connectFailed, "Message").text = "Could not connect to the host";
            Screens.Back(menu);

            menu.matchEntryPrefab = _Entry(typeof(MatchListEntry), "MatchEntry", "JoinMatch");
            menu.matchMimicEntryPrefab = _Entry(typeof(MimicMatchListEntry), "MimicMatchEntry", "JoinMimic");
            return menu;
        }

        /// <summary>A row of the match list: its join button, showing the host, players, mode, status and lock.</summary>
        private static GameObject _Entry(System.Type entryType, string name, string joinName)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(RectTransform), entryType);
            var entry = (MatchListEntry)prefab.GetComponent(entryType);
            entry.join = Screens.Button(prefab, joinName, entry.Join);
            entry.host = Screens.Text(entry.join.gameObject, "Host");
            entry.players = Screens.Text(entry.join.gameObject, "Players");
            entry.mode = SceneContent.Child(entry.join.gameObject, "Mode", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            entry.roomStatus = SceneContent.Child(entry.join.gameObject, "Status", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            entry.roomStatusAnim = entry.roomStatus.gameObject.AddComponent<TweenAnimator>();
            entry.locked = SceneContent.Child(entry.join.gameObject, "Locked");
            entry.friend = SceneContent.Child(entry.join.gameObject, "Friend");
            return prefab;
        }

        /// <summary>
        /// Quick match: a button for each option (one online mode each, in the data's order, then any of them), its
        /// panels, the host name it shows, region and back.
        /// </summary>
        public static QuickMatchMenu QuickMatchMenu()
        {
            var menu = Screens.Menu<QuickMatchMenu>(out GameObject prefab);
            menu.buttonsPanel = SceneContent.Child(prefab, "Options");
            GameModeInfo[] modes = _OnlineModes;
            menu.quickMatchOptions = new QuickMatchMenu.QuickMatchOption[modes.Length + 1];
            for (int i = 0; i < modes.Length; i++)
            {
                menu.quickMatchOptions[i] = new QuickMatchMenu.QuickMatchOption
                {
                    quickMatchButton = Screens.Button(menu.buttonsPanel, "Quick" + _ModeName(modes[i]), menu.SelectQuickMatchMode, i).gameObject,
                    gameModes = new[] { modes[i] },
                };
            }
            menu.quickMatchOptions[modes.Length] = new QuickMatchMenu.QuickMatchOption
            {
                quickMatchButton = Screens.Button(menu.buttonsPanel, "QuickAny", menu.SelectQuickMatchMode, modes.Length).gameObject,
                gameModes = modes,
            };
            menu.searchingForGamePanel = SceneContent.Child(prefab, "Searching");
            menu.joinSuccessPanel = SceneContent.Child(prefab, "MatchFound");
            menu.hostNameText = SceneContent.Child(menu.joinSuccessPanel, "Host", typeof(Text)).GetComponent<Text>();
            menu.hostingPanel = SceneContent.Child(prefab, "Hosting");
            menu.codesConfig = GameData.Asset<RegionCodesConfig>("RegionCodes");
            menu.regionButtonText = SceneContent.Child(Screens.Button(menu.buttonsPanel, "Region", menu.OpenRegionSettings).gameObject, "Label", typeof(Text)).GetComponent<Text>();
            Screens.Back(menu);
            return menu;
        }

        /// <summary>The network notice: its reason and next-action texts, and its action button with a localized label.</summary>
        public static NetworkDisconnectMenu NetworkDisconnectMenu()
        {
            var menu = Screens.Menu<NetworkDisconnectMenu>(out GameObject prefab);
            menu.resonText = Screens.Text(prefab, "Reason");
            menu.nextActionText = Screens.Text(prefab, "NextAction");
            Button action = Screens.Back(menu, "Action");
            menu.actionButton = action.gameObject.AddComponent<UIButton>();
            menu.buttonLocText = SceneContent.Child(action.gameObject, "Label", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            return menu;
        }

        /// <summary>
        /// The scene the join state loads for a platform invite, and the state's prefab naming it: its menu manager opens
        /// the join screen (connecting, then the failure; back aborts the join).
        /// </summary>
        public static GameStateJoin JoinScene(string sceneName)
        {
            var scene = new SceneContent(sceneName);
            var manager = scene.Add("MatchJoinManager", typeof(MatchJoinManager)).GetComponent<MatchJoinManager>();
            var menu = Screens.Menu<MatchJoinMenu>(out GameObject prefab);
            menu.connecting = SceneContent.Child(prefab, "Connecting");
            menu.connectFailed = SceneContent.Child(prefab, "ConnectFailed");
            Screens.Back(menu);
            manager.menus.Add(menu);
            scene.Register();

            var state = SceneContent.Prefab("GameStateJoin", typeof(GameStateJoin)).GetComponent<GameStateJoin>();
            state.joinScene = sceneName;
            return state;
        }

        /// <summary>
        /// The room's events: a canvas group over the screens, which leaves them on top and active, fading along a straight
        /// curve, and the line prefab (a localized text) it stacks.
        /// </summary>
        public static RoomEventsPanel RoomEventsPanel()
        {
            var menu = Screens.Menu<RoomEventsPanel>(fill: false);
            menu.autoSelect = false;
            menu.passive = true;
            menu.fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            menu.textPrefab = SceneContent.Prefab("RoomEventLine", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LocalizedText));
            return menu;
        }
    }
}
