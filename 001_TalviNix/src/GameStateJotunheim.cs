/*
 * Starts the single-player Jotunheim mode: it unpauses, resets input players and flags couch input
 * as single player before loading the scene. The platform manager is initialized only after the
 * scene has loaded.
 */
using TalviNix.Assets;
using TalviNix.Game;
using UnityEngine;

namespace TalviNix
{
    public class GameStateJotunheim : GameState<GameStateJotunheim>
    {
        public string jotumheimScene;

        public override void OnActivate()
        {
            GameStateManager.Instance.IsPaused = false;
            InputManager.Instance.ResetInputPlayers();

            // Jotunheim is a single player game
            InputManager.Instance.SinglePlayerCouch = true;

            // Load 'Jotunheim' scene
            SceneManager.Instance.ActivateScene(jotumheimScene, true, _OnJotumheimSceneLoaded);
        }

        private void _OnJotumheimSceneLoaded()
        {
            PlatformManager.Instance.Initialize();
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }
    }
}
