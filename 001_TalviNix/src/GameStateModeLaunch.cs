using TalviNix.Assets;
using TalviNix.Game;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// A game state for initializing a pre-rage session to a variable point in
    /// time.
    /// </summary>
    public class GameStateModeLaunch : GameState<GameStateModeLaunch>
    {
        /// <summary>
        /// Launches a mode with no lobby map. Subclasses continue in _OnGameRoomReady.
        /// </summary>
        public override void OnActivate()
        {
            GameStateManager.Instance.IsPaused = false;
            GameManagers.ModeManager.OnMatchModeLaunched += _OnMatchModeLaunched;
            GameManagers.ModeManager.LaunchMode();
            Debug.LogWarning("[GameState] Activating single player state!");
        }

        public override void OnDeactivate()
        {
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

            // Called only after the room is ready and no assets are unloading.
            _OnGameRoomReady();
        }

        /// <summary>
        /// Does nothing by default. Subclasses override it to continue the launch.
        /// </summary>
        protected virtual void _OnGameRoomReady()
        {
        }
    }
}
