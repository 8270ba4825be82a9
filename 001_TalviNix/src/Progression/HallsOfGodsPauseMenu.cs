/*
 * Pause menu for the halls: opening it sets HallsOfValhallaMenu.IsPaused, which freezes time, and
 * going back clears the flag before the base back handling. Leaving for the main menu while
 * traveling aborts the travel with a callback that activates the menu state, then closes the pause
 * menu. When not traveling it closes the pause menu and activates the menu state at once. Settings
 * and help open their own menus.
 */
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Progression
{
    public class HallsOfGodsPauseMenu : SimpleMenu<HallsOfGodsPauseMenu>
    {
        public override void OnActivate()
        {
            base.OnActivate();
            HallsOfValhallaMenu.IsPaused = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        public void OnMainMenu()
        {
            if(GameState<GameStateCampaign>.Instance.IsTraveling)
            { 
                GameState<GameStateCampaign>.Instance.AbortTravel(() =>
                {
                    GameState<GameStateMenu>.Activate();
                });

                OnBackPressed();
            }
            else
            {
                OnBackPressed();
                GameState<GameStateMenu>.Activate();
            }
        }

        public override void OnBackPressed()
        {
            HallsOfValhallaMenu.IsPaused = false;
            base.OnBackPressed();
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
