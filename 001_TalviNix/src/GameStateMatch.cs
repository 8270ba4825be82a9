using System.Collections;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.Network;

namespace TalviNix
{
    /// <summary>
    /// A game state for starting a match session.
    /// </summary>
    public class GameStateMatch : GameState<GameStateMatch>
    {
        /// <summary>
        /// A match can start only from the lobby, from mode launch or from the tutorial.
        /// </summary>
        public override bool CanActivate()
        {
            return GameStateLobby.IsActive || GameStateModeLaunch.IsActive || GameStateTutorial.IsActive;
        }

        public override void OnActivate()
        {
            // Stays false until all maps are loaded and, when needed, the match has advanced.
            IsReady = false;

            StartCoroutine(_LoadGameMaps());
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Loads all game maps. If it's network mode, wait for other players to load the maps.
        /// </summary>
        private IEnumerator _LoadGameMaps()
        {
            // make sure scene state is not busy
            yield return new WaitWhile(() => AssetManager.HasPendingJobs() );

            // Maps load one after another. Only the first one, at index 0, goes through the flag
            // that the first load uses. An empty entry ends the list early and skips the master
            // setup below.
            var maps = GameManagers.Match.GetSelectedMapList();

            // start loading all maps in parallel
            if (maps != null)
            {
                for (var i = 0; i < maps.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(maps[i]))
                    {
                        SceneManager.Instance.LoadScene(maps[i], true, i == 0);
                        yield return new WaitWhile(() => SceneManager.Instance.LoadingInProgress);
                    }
                    else
                    {
                        IsReady = true;

                        // quick exit
                        yield break;
                    }
                }

                // not our game room, no need to wait for anyone
                if (GameManagers.ModeManager.IsOnlineMode() && !PhotonConnectionManager.Instance.CheckPlatformNetwork())
                {
                    IsReady = true;
                }
                else
                {
                    if (GameManagers.Match != null)
                    {
                        // The map manager appears only after the map scenes load, so the wait
                        // polls for it each frame.
                        yield return new WaitUntil(() => GameManagers.Match.Mode.MapManager != null);

                        if (GameManagers.Match.Mode.MapManager.Assets != null)
                        {
                            GameManagers.Match.Mode.MapManager.Assets.manifests.Register<PrefabsManifest>();
                        }

                        // Advances the match only after the prefab manifest is registered.
                        GameManagers.Match.NextState();
                    }
                }
            }

            // Also reached when there are no maps at all.
            IsReady = true;
        }
    }
}
