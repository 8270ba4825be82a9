/*
 * Returns to the main menu. It resets the modes and waits in a coroutine until no mode is
 * selected, then clears the database, resets input players, loads the menu scene and shuts down
 * the Photon connection. After the scene loads, the state is marked ready and any pending platform
 * invite is processed, which can start a join.
 */
using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.Network;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class GameStateMenu : GameState<GameStateMenu>
    {
        public string menuScene;
        public string gameManagerScene;

        public override void OnActivate()
        {
            IsReady = false;

            GameStateManager.Instance.IsPaused = false;
            // Clearing the loading screen content here keeps the content from an earlier session
            // off the screen while the menu loads.
            VideoManager.Instance.LoadingScreenContent = null;


            GameManagers.ModeManager.ResetModes();

            StartCoroutine(_Activate());
        }

        private IEnumerator _Activate()
        {
            // wait for mode de-registration
            yield return new WaitUntil(() => GameManagers.ModeManager.SelectedMode == null);

            DatabaseManager.Instance.Clear();

            InputManager.Instance.ResetInputPlayers();
            SceneManager.Instance.ActivateScene(menuScene, true, _OnMenuSceneLoaded);

            // The shutdown is issued right after the scene load is requested, without waiting for
            // the load callback.
            PhotonConnectionManager.Instance.Shutdown();
        }

        private void _OnMenuSceneLoaded()
        {
            // Set before the invite is processed, so anything that processing triggers sees the
            // menu as ready.
            IsReady = true;

            // INVITE CHECK HERE
            PlatformManager.Instance.Network.ProcessActiveInvite();
            GameManagers.PlayFab.CheckPlayerStatus(null);
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }
    }
}
