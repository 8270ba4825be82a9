/*
 * Pause menu for a match: activating it sets the global pause flag and backing out clears it. Its
 * handlers fade in the loading screen before switching to the main menu or lobby state, open
 * settings or help, reset the campaign when the mode supports it, or reset survival tips.
 */
using TalviNix.Game;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class MatchPauseMenu : SimpleMenu<MatchPauseMenu>
	{
        public void OnMainMenu()
        {
            LoadingScreenMenu.FadeIn();
            GameState<GameStateMenu>.Activate();
            Hide();
        }

        public void OnLobby()
        {
            LoadingScreenMenu.FadeIn();
            GameState<GameStateLobby>.Activate();
            Hide();
        }

        public void OnSettings()
        {
            SettingsMenu.Show();
        }

        public void OnHelp()
        {
            TutorialHelpMenu.Show();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            GameStateManager.Instance.IsPaused = true;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            GameStateManager.Instance.IsPaused = false;
        }

        public void OnCampaignReset()
        {
            ICampaignMode campaignMode = GameManagers.Match.Mode as ICampaignMode;
            if (campaignMode != null)
            {
				campaignMode.ResetCampaign();
            }

            // Leaving through OnBackPressed also clears the pause flag after the reset.
            OnBackPressed();
		}

        public void OnResetHints()
        {
            SurvivalMode.ResetTips();
        }
    }
}
