using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The pause menus the modes open, each a prefab of the menu manager that opens it, with the buttons of its
    /// handlers: the match's (Resume, Lobby, MainMenu, Settings, Help), the tutorial's (Resume, Chapters, MainMenu,
    /// Settings) and the intro story's (Resume, Settings, MainMenu, Skip, ResetAndExit);
    /// and the tutorial's finish menu (Replay, Rematch, Exit).
    /// </summary>
    public static class PauseMenus
    {
        public static MatchPauseMenu Match()
        {
            MatchPauseMenu menu = Screens.Menu<MatchPauseMenu>();
            Screens.Button(menu.gameObject, "Resume", menu.OnBackPressed);
            Screens.Button(menu.gameObject, "Lobby", menu.OnLobby);
            Screens.Button(menu.gameObject, "MainMenu", menu.OnMainMenu);
            Screens.Button(menu.gameObject, "Settings", menu.OnSettings);
            Screens.Button(menu.gameObject, "Help", menu.OnHelp);
            return menu;
        }

        /// <summary>The help screen the pause menus open; back closes it.</summary>
        public static TutorialHelpMenu Help()
        {
            TutorialHelpMenu menu = Screens.Menu<TutorialHelpMenu>();
            Screens.Button(menu.gameObject, "CloseHelp", menu.OnBackPressed);
            return menu;
        }

        public static TutorialPauseMenu Tutorial()
        {
            TutorialPauseMenu menu = Screens.Menu<TutorialPauseMenu>();
            Screens.Button(menu.gameObject, "Resume", menu.OnBackPressed);
            Screens.Button(menu.gameObject, "Chapters", menu.OnChapters);
            Screens.Button(menu.gameObject, "MainMenu", menu.OnMainMenu);
            Screens.Button(menu.gameObject, "Settings", menu.OnSettings);
            return menu;
        }

        public static IntroStoryPauseMenu IntroStory()
        {
            IntroStoryPauseMenu menu = Screens.Menu<IntroStoryPauseMenu>();
            Screens.Button(menu.gameObject, "Resume", menu.OnBackPressed);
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
