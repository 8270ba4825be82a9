/*
 * Pause menu inside the lobby that returns to the main menu game state behind a loading fade, or
 * opens settings or help on top.
 */
using TalviNix.Game;
using TalviNix.UI;

namespace TalviNix
{
    public class LobbyPauseMenu : SimpleMenu<LobbyPauseMenu>
    {
        public void OnMainMenu()
        {
            LoadingScreenMenu.FadeIn();
            GameState<GameStateMenu>.Activate();
            Hide();
        }

        public void OnSettings()
        {
            SimpleMenu<SettingsMenu>.Show();
        }

        public void OnHelp()
        {
            SimpleMenu<TutorialHelpMenu>.Show();
        }
    }
}
