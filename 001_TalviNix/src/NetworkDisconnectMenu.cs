/*
 * Shows why the network connection ended and, depending on the reason, either a return-to-menu
 * notice or a quit button. OnSetup reads NetworkDisconnectMenuParams and sets the layout for the
 * reason. OnActivate then starts a routine that shows the message, waits the display time, runs
 * the end action, and hides the menu once the menu game state is active and ready. For
 * DMM_AuthFail, back runs the end action instead of the base back behaviour.
 */
using System.Collections;
using TalviNix.Game;
using TalviNix.UI;

using TMPro;

using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
    public class NetworkDisconnectMenu : SystemMenu<NetworkDisconnectMenu>
    {
        public TMP_Text resonText;
        public TMP_Text nextActionText;
        public LocalizedText buttonLocText;
        public UIButton actionButton;

        //====================================
        //fields
        private NetworkDisconnectReason _reason;

        /// <summary>
        /// Set in OnSetup and cleared once OnActivate starts the routine, so a later activation
        /// without a new OnSetup does not restart the message or timer.
        /// </summary>
        private NetworkDisconnectMenuParams _pendingParams;
        /// <summary>
        /// Kept apart from _pendingParams because OnBackPressed needs it after _pendingParams has
        /// been cleared.
        /// </summary>
        private System.Action _onEndAction;

        //====================================
        //overrides
        public override void OnSetup(MenuParameters parameters)
        {
            base.OnSetup(parameters);

            _pendingParams = parameters as NetworkDisconnectMenuParams;
            // Reads the parameters without a null check, so OnSetup requires a
            // NetworkDisconnectMenuParams argument.
            _reason = _pendingParams.reason;

            _onEndAction = _pendingParams.onEndAction;

            // Notice reasons hide the button and cursor and show the return-to-menu text.
            // DMM_AuthFail shows a quit button with the cursor and selection held on it. Any other
            // reason only enables the button and leaves visibility as it was.
            switch(_pendingParams.reason)
            {
                case NetworkDisconnectReason.NetworkDown:
                case NetworkDisconnectReason.ServerShutdown:
                case NetworkDisconnectReason.ConnectionLost:
                case NetworkDisconnectReason.PS4_AgeRestricted:
                case NetworkDisconnectReason.PS4_UserNotSignedIn:
                case NetworkDisconnectReason.DisconnectedFromNetwork:
                case NetworkDisconnectReason.Switch_UserAuthFail:
                case NetworkDisconnectReason.Switch_InvalidUser:

                    showMouseCursor = false;
                    nextActionText.gameObject.SetActive(true);
                    actionButton.gameObject.SetActive(false);
                    nextActionText.text = LocalizationManager.Instance.TryGetLocalizedText("network_message_returntomenu");
                    break;

                case NetworkDisconnectReason.DMM_AuthFail:

                    // Binds the button's submit to the UIGlobalBack action; for this reason
                    // OnBackPressed runs the end action rather than the base behaviour.
                    actionButton.submitAction = "UIGlobalBack";
                    actionButton.enabled = true;

                    nextActionText.gameObject.SetActive(false);
                    actionButton.gameObject.SetActive(true);
                    buttonLocText.SetLocalizedId("dmm_message_quit");

                    showMouseCursor = true;
                    autoSelect = true;
                    keepSelected = true;
                    break;

                default:
                    actionButton.enabled = true;
                    break;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            if(_pendingParams != null)
            {
                StartCoroutine(_WaitForMenuRoutine(_pendingParams));
                _pendingParams = null;
            }
        }

        public override void OnBackPressed()
        {
            switch(_reason)
            {
                case NetworkDisconnectReason.DMM_AuthFail:
                    _onEndAction?.Invoke();
                    break;

                default:
                    base.OnBackPressed();
                    break;
            }
        }

        //====================================
        //routines
        IEnumerator _WaitForMenuRoutine(NetworkDisconnectMenuParams providedParams)
        {
            // The message is set before the display-time check, so it shows even when the menu
            // stays open indefinitely.
            resonText.text = providedParams.message;

            // A negative display time keeps the menu open: this routine then neither runs the end
            // action nor calls Hide.
            if(providedParams.displayTime < 0)
            {
                yield break;
            }

            // Realtime, so a zero time scale does not stall the countdown.
            yield return new WaitForSecondsRealtime(providedParams.displayTime);

            //expire action
            if(providedParams.onEndAction != null)
            {
                // The end action runs before the waits below, which then keep the menu on screen
                // until the menu game state is active and reports ready.
                providedParams.onEndAction();
            }

            yield return new WaitUntil(() => { return TalviNix.Game.GameState<GameStateMenu>.IsActive; });
            yield return new WaitUntil(() => { return TalviNix.Game.GameStateManager.Instance.ActiveState.IsReady; });

            Hide();
        }
    }
}
