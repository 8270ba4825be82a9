/*
 * Shows a full-screen message that starts as a waiting text and can switch once to a failure text,
 * then runs a caller's callback after a real-time delay. OnSetup stores the parameters in a static
 * field. OnActivate copies both strings out of it and displays the waiting one. The static Fail
 * forwards to the active instance. The parameters object is the shared one from
 * OverlayMenuParams.Create, so its strings are those of the latest Create call.
 */
using System.Collections;
using TalviNix.Game;
using TalviNix.UI;
using TMPro;

using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
    public class MessageOverlayMenu : SimpleMenu<MessageOverlayMenu>
    {
        public TMP_Text messageText;

        /// <summary>
        /// Seconds, in unscaled time, between showing the failure text and invoking the callback
        /// passed to Fail.
        /// </summary>
        public float failWaitTime = 2f;

        //====================================
        //fields
        private string _waitingMessage;
        private string _failMessage;
        /// <summary>
        /// Reset on each activation; once set, later Fail calls in the same activation return
        /// early, so only the first one starts the wait.
        /// </summary>
        private bool _failed = false;

        /// <summary>
        /// A null argument, or one that is not OverlayMenuParams, leaves this null, and OnActivate
        /// then keeps the previous text and messages.
        /// </summary>
        private static OverlayMenuParams _loadedParams;

        //====================================
        //overrides
        public override void OnSetup(MenuParameters parameters)
        {
            base.OnSetup(parameters);
            _loadedParams = parameters as OverlayMenuParams;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _failed = false;
            if(_loadedParams != null)
            {
                _waitingMessage = _loadedParams.messageWaiting;
                _failMessage = _loadedParams.messageFail;
                messageText.text = _waitingMessage;
            }
        }

        //====================================
        //interface
        public static void Fail(System.Action onFailOver)
        {
            // Calls made while no instance exists or it is inactive are dropped, and onFailOver is
            // then never invoked.
            if (Instance != null && Instance._active)
            {
                Instance._Fail(onFailOver);
            }
        }

        //====================================
        //private
        private void _Fail(System.Action onFailOver)
        {
            if (_failed)
            {
                return;
            }

            _failed = true;
            messageText.text = _failMessage;
            StartCoroutine(_FailWaitRoutine(onFailOver));
        }

        //====================================
        //routines
        private IEnumerator _FailWaitRoutine(System.Action onFailOver)
        {
            // A realtime wait keeps the delay running while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(failWaitTime);

            onFailOver?.Invoke();
        }

        //====================================
        //nested
        public class OverlayMenuParams : MenuParameters
        {
            public string messageWaiting;
            public string messageFail;

            /// <summary>
            /// One shared instance; each Create overwrites its fields rather than allocating a new
            /// object.
            /// </summary>
            private static OverlayMenuParams s_parms = null;
            
            public static OverlayMenuParams Create(string waitMessage, string failMessage)
            {
                if(s_parms == null)
                {
                    s_parms = new OverlayMenuParams();
                }

                s_parms.messageFail = failMessage;
                s_parms.messageWaiting = waitMessage;

                return s_parms;
            }

            /// <summary>
            /// Fills the waiting text with the localized loading string and the failure text with
            /// the network-down string.
            /// </summary>
            public static OverlayMenuParams Defaults()
            {
                return Create(
                    LocalizationManager.Instance.TryGetLocalizedText("tournamentmenu_loading"),
                    LocalizationManager.Instance.TryGetLocalizedText("network_message_networkdown"));
            }
        }
    }
}
