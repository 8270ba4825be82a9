/*
 * Joins a game from a pending platform invite. Activation resets the modes, then a coroutine waits
 * until the selected mode has been cleared, clears the database, resets input players and loads
 * the join scene. Once the scene is loaded, the invite chooses the mode and the lobby to join, and
 * join failures are routed to Abort. When the mode launches, the Bolt client is started for the
 * invite's region. Each handler is a one-shot and removes itself where the code shows it.
 */
using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.UI;
using System;
using System.Collections;
using UdpKit;
using UdpKit.Platform.Photon;
using UdpKit.Platform;
using UnityEngine;

namespace TalviNix
{
    public class GameStateJoin : GameState<GameStateJoin>
    {
        public string joinScene;

        /// <summary>
        /// Kept from scene load so that _OnModeLoaded can later read the region of the same invite.
        /// </summary>
        private PlatformNetwork.LobbyInvite _activeInvite;

        public override void OnActivate()
        {
            GameStateManager.Instance.IsPaused = false;

            GameManagers.ModeManager.ResetModes();

            StartCoroutine(_Activate());
        }

        private IEnumerator _Activate()
        {
            // wait for mode de-registration
            yield return new WaitUntil(() => GameManagers.ModeManager.SelectedMode == null);

            DatabaseManager.Instance.Clear();

            InputManager.Instance.ResetInputPlayers();
            // The join scene is loaded only after the mode is gone and the database is cleared, so
            // it starts from an empty state.
            SceneManager.Instance.ActivateScene(joinScene, true, _OnSceneLoaded);
        }

        private void _OnSceneLoaded()
        {
            _activeInvite = PlatformManager.Instance.Network.GetActiveInvite();

            // A null invite means the invitation is no longer valid, so the player is sent back to
            // the menu instead.
            if (_activeInvite != null)
            {
                GameManagers.ModeManager.OnMatchModeLaunched += _OnModeLoaded;
                GameManagers.ModeManager.RequestCustomMode = _activeInvite.CustomMode;
                GameManagers.ModeManager.SelectMode(_activeInvite.ModeItemId, true);

                // get room manager and join game with lobby id
                ((IOnlineGameRoomManager)GameManagers.Room).JoinGame(_activeInvite.Lobby);
                
                PhotonConnectionManager.Instance.OnJoinGameFailed += _OnJoinFailed;
            }
            else
            {
                // players no longer invited
                GameStateMenu.Activate();
            }
        }

        private void _OnModeLoaded()
        {
            // This subscription is removed by its own handler on the first matches-list update, so
            // only one update is consumed.
            PhotonConnectionManager.Instance.OnMatchesListUpdate += Instance_OnMathesListUpdate;
            // The client is started only after the invited mode has launched, in the region stored
            // on the invite.
            PhotonConnectionManager.Instance.StartBoltClient(_activeInvite.Region);
            GameManagers.ModeManager.OnMatchModeLaunched -= _OnModeLoaded;
        }

        private void Instance_OnMathesListUpdate(System.Collections.Generic.List<PhotonSession> matches, PlatformTokenManager tokenManager)
        {
            PhotonConnectionManager.Instance.OnMatchesListUpdate -= Instance_OnMathesListUpdate;
        }

        /// <summary>
        /// If the join menu is open, Abort waits until its failure message has finished; otherwise
        /// it runs at once.
        /// </summary>
        private void _OnJoinFailed(String reason)
        {
            var menu = MatchJoinMenu.Instance;

            if (menu != null)
            {
                menu.OnFailMessageEnd += Abort;
                menu.Fail();
            }
            else
            {
                Abort();
            }
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Clears the invite before returning to the menu, because GameStateMenu processes the
        /// active invite once its scene loads and would otherwise start the join again.
        /// </summary>
        public static void Abort()
        {
            PlatformManager.Instance.Network.ClearActiveInvite();

            GameStateMenu.Activate();
        }
    }
}
