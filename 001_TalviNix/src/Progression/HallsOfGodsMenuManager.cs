/*
 * Opens the halls menu unpaused on start and runs the exit sequence. The favor controller is
 * switched off, the player is teleported after teleportDelay seconds, and the campaign loading
 * screen then fades in over exitDelay with a callback that activates the menu game state.
 */
using TalviNix.Game;
using TalviNix.UI;
using System.Collections;
using UnityEngine;

namespace TalviNix.Progression
{
    public class HallsOfGodsMenuManager : MenuManager
    {
        public HeroPlayerTeleporter playerTeleporter;
        [Header("Exit Sequence")]
        public float teleportDelay = 0.7f;
        public float exitDelay = 0.5f;

        private void Start()
        {
            SimpleMenu<HallsOfValhallaMenu>.Show();
            // IsPaused ignores an unchanged value, so this resets the time scale and camera
            // control only when a pause is still set.
            HallsOfValhallaMenu.IsPaused = false;
        }

        public void GoToMenu()
        {
            GameState<GameStateMenu>.Activate();
        }

        public void TeleportFromExit()
        {
            StartCoroutine( _ExitRoutine() );
        }

        private IEnumerator _ExitRoutine()
        {
            if(HallsOfFavorController.Instance)
            {
                HallsOfFavorController.Instance.ControllerActive = false;
            }

            yield return new WaitForSeconds(teleportDelay);

            playerTeleporter.TeleportPlayer();

            FadeMenu<CampaignLoadingScreenMenu>.FadeIn(exitDelay,null,()=> 
            {
                GoToMenu();
            });
        }
    }
}
