using System.Collections.Generic;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The pause menus the modes open, each a prefab of the menu manager that opens it, with the buttons of its
    /// handlers: the match's (Resume, Lobby, MainMenu, Settings, Help, and for a campaign mode CampaignReset, for
    /// survival ResetHints), the tutorial's (Resume, Chapters, MainMenu, Settings) and the intro story's (Resume,
    /// Settings, MainMenu, Skip, ResetAndExit); the settings screen they open with the screens its buttons open;
    /// and the tutorial's finish menu (Replay, Rematch, Exit).
    /// </summary>
    public static class PauseMenus
    {
        /// <summary>
        /// The match's pause: Lobby where the mode has a lobby scene to go back to (the versus modes), CampaignReset where
        /// the mode is a campaign mode (survival restarts, the intro replays its chapter), ResetHints in survival.
        /// </summary>
        public static MatchPauseMenu Match(bool lobby = true, bool campaignReset = false, bool resetHints = false)
        {
            MatchPauseMenu menu = Screens.Menu<MatchPauseMenu>();
            Screens.Back(menu, "Resume");
            if (lobby) Screens.Button(menu.gameObject, "Lobby", menu.OnLobby);
            Screens.Button(menu.gameObject, "MainMenu", menu.OnMainMenu);
            Screens.Button(menu.gameObject, "Settings", menu.OnSettings);
            Screens.Button(menu.gameObject, "Help", menu.OnHelp);
            if (campaignReset) Screens.Button(menu.gameObject, "CampaignReset", menu.OnCampaignReset);
            if (resetHints) Screens.Button(menu.gameObject, "ResetHints", menu.OnResetHints);
            return menu;
        }

        /// <summary>
        /// The settings screen a pause opens and the screens its buttons open (as the main menu's list holds them), for
        /// the list of the menu manager that opens the pause; back returns to the pause.
        /// </summary>
        public static Menu[] Settings()
        {
            var menus = new List<Menu>
            {
                MenuScreens.SettingsMenu(), MenuScreens.AudioSettingsMenu(), MenuScreens.VideoSettingsMenu(), MenuScreens.GamePrivacyMenu(),
                MenuScreens.RegionSelectMenu(), MenuScreens.HelpMenu(), StreamerSettings.Menu(),
            };
            menus.AddRange(MenuScreens.HelpPages());
            InputScreens.AddControlsMenus(menus);
            return menus.ToArray();
        }

        /// <summary>The help screen the pause menus open; back closes it.</summary>
        public static TutorialHelpMenu Help()
        {
            TutorialHelpMenu menu = Screens.Menu<TutorialHelpMenu>();
            Screens.Back(menu, "CloseHelp");
            return menu;
        }

        public static TutorialPauseMenu Tutorial()
        {
            TutorialPauseMenu menu = Screens.Menu<TutorialPauseMenu>();
            Screens.Back(menu, "Resume");
            Screens.Button(menu.gameObject, "Chapters", menu.OnChapters);
            Screens.Button(menu.gameObject, "MainMenu", menu.OnMainMenu);
            Screens.Button(menu.gameObject, "Settings", menu.OnSettings);
            return menu;
        }

        public static IntroStoryPauseMenu IntroStory()
        {
            IntroStoryPauseMenu menu = Screens.Menu<IntroStoryPauseMenu>();
            Screens.Back(menu, "Resume");
            Screens.Button(menu.gameObject, "Settings", menu.OnBtnOpenSettings);
            Screens.Button(menu.gameObject, "MainMenu", menu.OnBtnExitToMainMenu);
            Screens.Button(menu.gameObject, "Skip", menu.OnSkip);
            Screens.Button(menu.gameObject, "ResetAndExit", menu.OnResetAndExit);
            return menu;
        }

        public static TutorialFinishMenu TutorialFinish()
        {
            TutorialFinishMenu menu = Screens.Menu<TutorialFinishMenu>();
            Screens.Button(menu.gameObject, "Replay", menu.OnReplay);
            Screens.Button(menu.gameObject, "Rematch", menu.OnRematch);
            Screens.Button(menu.gameObject, "Exit", menu.OnExit);
            return menu;
        }
    }
}
