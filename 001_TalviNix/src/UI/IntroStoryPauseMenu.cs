/*
 * Pause menu for the intro story. Showing it pauses background cutscene audio and sets the global
 * pause flag; going back resumes both before the base close. Reset and skip act on the match mode
 * only when it is an ICampaignMode, then leave through the same back path so unpausing still runs.
 * Exit to main menu fades in the loading screen, activates the game state menu and hides this one.
 */
using TalviNix.Game;
using TalviNix.Progression;

namespace TalviNix.UI
{
    public class IntroStoryPauseMenu : SimpleMenu<IntroStoryPauseMenu>
    {

        public override void OnActivate()
        {
            base.OnActivate();

            AudioCutsceneHandler.PauseBackgroundClips();

            GameStateManager.Instance.IsPaused = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        public override void OnBackPressed()
        {
            // Unpause and resume audio before the base handler closes the menu.
            GameStateManager.Instance.IsPaused = false;

            AudioCutsceneHandler.ResumeBackgroundClips();

            base.OnBackPressed();
        }


        public void OnBtnOpenSettings()
        {
            SettingsMenu.Open();
        }


        public void OnBtnExitToMainMenu()
        {
            LoadingScreenMenu.FadeIn();

            GameStateMenu.Activate();

            IntroStoryPauseMenu.Hide();
        }

        public void OnResetAndExit()
        {
            ICampaignMode mode = GameManagers.Match.Mode as ICampaignMode;
            if (mode != null)
            {
                mode.ResetCampaign();
            }

            // Runs even when the mode is not a campaign, so the menu closes and unpauses either
            // way.
            OnBackPressed();
        }

        public void OnSkip()
        {
            ICampaignMode mode = GameManagers.Match.Mode as ICampaignMode;
            if (mode != null)
            {
                mode.SkipIntro();
            }

            OnBackPressed();
        }
    }
}
