/*
 * Tutorial pause menu: sets the pause flag while active and clears it on deactivation, and offers
 * the main menu, settings and chapter selection.
 */
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class TutorialPauseMenu : SimpleMenu<TutorialPauseMenu>
    {
        public void OnMainMenu()
        {
            // Switches straight to the menu state, without the loading fade the match pause menu
            // uses.
            GameState<GameStateMenu>.Activate();
        }

        public void OnSettings()
        {
            SettingsMenu.Show();
        }

        public void OnChapters()
        {
            Hide();
            TutorialChaptersMenu.Show(true);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            GameStateManager.Instance.IsPaused = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            GameStateManager.Instance.IsPaused = false;
        }
    }
}
