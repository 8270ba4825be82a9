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
    public class GameStateLobby : GameState<GameStateLobby>
    {
        /// <summary>
        /// IsReady is cleared only after LaunchMode, so a launch that completes synchronously must
        /// not set it.
        /// </summary>
        public override void OnActivate()
        {
            GameStateManager.Instance.IsPaused = false;
            GameManagers.ModeManager.OnMatchModeLaunched += _OnMatchModeLaunched;
            GameManagers.ModeManager.LaunchMode();

            IsReady = false;
        }

        public override void OnDeactivate()
        {
            // Unsubscribed here because the ModeManager outlives this state and would otherwise
            // call back into a destroyed object.
            GameManagers.ModeManager.OnMatchModeLaunched -= _OnMatchModeLaunched;
            Destroy(gameObject);
        }

        private void _OnMatchModeLaunched()
        {
            StartCoroutine(_WaitForGameRoom());
        }

        private IEnumerator _WaitForGameRoom()
        {
            yield return new WaitUntil(() =>
                GameManagers.Room.IsReady()
                && !AssetManager.HasUnloadingJobs() // we need game room to be setup!
                && _CheckCustomModeReady() // custom room params MUST be downloaded or local
            );
            
            // Assumes Match.Mode has been assigned by the time the room is ready.
            SceneManager.Instance.LoadScene(GameManagers.Match.Mode.LobbyMap, true, true, _OnLobbySceneLoaded);
        }

        private void _OnLobbySceneLoaded()
        {
            IsReady = true;
        }

        /// <summary>
        /// True when this client's custom parameters can be trusted: it is master, there is no
        /// custom mode, or the download is done.
        /// </summary>
        private bool _CheckCustomModeReady()
        {
            return GameManagers.Match.IsMaster() // master client always has the latest database values
                || !GameManagers.ModeManager.RequestCustomMode // we don't have a custom mode
                || GameManagers.CustomParams.ParamsReady; // custom params are downloaded
        }
    }
}
