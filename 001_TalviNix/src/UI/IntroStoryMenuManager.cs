/*
 * Each frame, while no intro-story pause menu exists, a press of the system player's back action
 * opens that menu and plays the back sound. Destroying this manager clears the global pause flag.
 */
using TalviNix.Game;
using TalviNix.Progression;
using UnityEngine;

using Rewired;

namespace TalviNix.UI
{
    public class IntroStoryMenuManager : MenuManager
    {
        public string backButtonAction = "UIGlobalBack";

        public void OpenPauseMenu()
        {
            IntroStoryPauseMenu.Show();
        }

        // Update is called once per frame
        void Update()
        {
            // The Instance check stops a second press from opening another pause menu on top of
            // the first.
            if (ReInput.players.SystemPlayer != null && Menu<IntroStoryPauseMenu>.Instance == null && ReInput.players.SystemPlayer.GetButtonDown(backButtonAction) == true)
            {
                OpenPauseMenu();
                SoundManager.Play(SoundManager.UIEvent.Back);
            }

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The pause menu sets this flag when shown, so it is cleared here in case the scene
            // goes away while paused.
            GameStateManager.Instance.IsPaused = false;
        }
    }
}
