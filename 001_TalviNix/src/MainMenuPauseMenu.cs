/*
 * Button handlers for the main menu's pause menu, each opening the settings, credits, help or
 * quit-prompt menu.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class MainMenuPauseMenu : SimpleMenu<MainMenuPauseMenu>
    {
        public void OnSettings()
        {
            SettingsMenu.Show();
        }

        public void OnCredits()
        {
            CreditsMenu.Show();
        }

        public void OnHelp()
        {
            HelpMenu.Show();
        }

        public void OnQuit()
        {
            QuitPromptMenu.Show();
        }
    }
}
