/*
 * Boot state that loads the managers scene and waits for it to finish. It then initializes the
 * platform and loads the menu scene behind the loading screen. Once that screen stops running, it
 * hands over to the menu state.
 */
using System.Collections;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The first game state launched. Loads the managers and menu scenes.
    /// </summary>
    public class GameStateBoot : Game.GameState<GameStateBoot>
    {
        public string managersScene;

        public string menuScene;

        public override void OnActivate()
        {
            StartCoroutine(_BootGame());
        }

        private IEnumerator _BootGame()
        {
            SceneManager.Instance.LoadScene(managersScene, true);
            // Waiting here means PlatformManager is initialized only after the managers scene has
            // fully loaded.
            yield return new WaitWhile(() => SceneManager.Instance.LoadingInProgress);
            PlatformManager.Instance.Initialize();
            SceneManager.Instance.LoadScene(menuScene, false, true);
            yield return new WaitWhile(() => UI.LoadingScreen.Instance.Running);
            Game.GameState<GameStateMenu>.Activate();
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }
    }
}
