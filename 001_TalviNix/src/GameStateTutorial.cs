/*
 * Starts the tutorial. It asks the mode manager to launch the selected mode and, once the launch
 * event fires, waits in a coroutine until the game room reports ready and no asset unloading jobs
 * are left.
 */
using TalviNix.Assets;
using TalviNix.Game;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class GameStateTutorial : GameState<GameStateTutorial>
    {
        public override void OnActivate()
        {
            GameStateManager.Instance.IsPaused = false;
            GameManagers.ModeManager.OnMatchModeLaunched += _OnMatchModeLaunched;
            GameManagers.ModeManager.LaunchMode();
            Debug.LogWarning("[GameState] Activating tutorial state!");
        }

        public override void OnDeactivate()
        {
            // Removing the launch handler keeps a later mode launch from starting a coroutine on
            // this destroyed state.
            GameManagers.ModeManager.OnMatchModeLaunched -= _OnMatchModeLaunched;
            Destroy(gameObject);
        }

        private void _OnMatchModeLaunched()
        {
            StartCoroutine(_WaitForGameRoom());
        }

        private IEnumerator _WaitForGameRoom()
        {
            // we need to make sure that the scene state is consistent before
            // we continue launching the game
            yield return new WaitUntil(() =>
                GameManagers.Room.IsReady()
                && !AssetManager.HasUnloadingJobs());
        }
    }
}
