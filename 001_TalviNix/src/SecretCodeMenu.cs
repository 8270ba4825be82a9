/*
 * Code-redeem screen. The player types a code into an inline field or, with a gamepad, into the
 * platform's on-screen keyboard. The inline field upper-cases input and keeps only letters and
 * digits. Confirm sends the code to GameManagers.PlayFab, swaps the entry panel for a localized
 * status message, and returns to entry after messageWaitTime, after confirming any pending loot
 * first. While the inline field is open the base selection is frozen; closing sets
 * _inputFieldIsClosing, and LateUpdate then releases the freeze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Rewired;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InputField = UnityEngine.UI.InputField;

namespace TalviNix
{
    public class SecretCodeMenu : SimpleMenu<SecretCodeMenu>
    {
        /// <summary>
        /// Localization ids looked up for messageText.
        /// </summary>
        private const string c_loadingTag = "tournamentmenu_loading";
        private const string c_successTag = "menu_secret_success";
        private const string c_expiredTag = "menu_secret_expired";
        private const string c_fail = "network_message_networkdown";

        /// <summary>
        /// Only these characters pass the inline field's validator, after upper-casing.
        /// </summary>
        private const string c_charPool = "QWERTYUIOPASDFGHJKLZXCVBNM1234567890";
        
        
        [Header("Parameters")]
        public float messageWaitTime = 2f;
        public float operationWaitTime = 5f;

        [Header("References")]
        public GameObject enterCodePanel;
        public GameObject messagePanel;
        
        [Space]
        public UIInputField inputField;
        public Button inputButton;
        public Button submitButton;
        public Button backButton;
        public Text inputText;

        public TMP_Text messageText;

        /// <summary>
        /// The label shows the value as given, while the stored code is upper-cased. Submit is
        /// enabled only when the code has a non-whitespace character.
        /// </summary>
        public string SecretCode
        {
            get => _secretCode;

            set
            {
                if (_secretCode == value)
                {
                    return;
                }

                _secretCode = value.ToUpper();
                inputText.text = value;
                submitButton.interactable = !string.IsNullOrWhiteSpace(_secretCode);
            }
        }

        /// <summary>
        /// While true, LateUpdate clears _freezeSelection every frame. _ActivateInputField sets it
        /// back to false.
        /// </summary>
        private bool _inputFieldIsClosing = false;
        /// <summary>
        /// When true, the PlayFab callbacks return without touching the UI.
        /// </summary>
        private bool _canceled = false;
        private string _secretCode;
        private HashSet<char> _chars;

        /// <summary>
        /// The set is built once from c_charPool so _OnValidateInput can look characters up
        /// quickly.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            inputButton.onClick.AddListener(() => _ActivateInputField());
            _chars = new HashSet<char>();
            for (int i = 0; i < c_charPool.Length; i++)
            {
                _chars.Add(c_charPool[i]);
            }
        }

        /// <summary>
        /// Clears both text displays and hides the inline field but keeps the stored code, so
        /// submit stays enabled if a code is still held.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            inputText.text = string.Empty;
            inputField.text = string.Empty;
            inputField.gameObject.SetActive(false);
            submitButton.interactable = !string.IsNullOrWhiteSpace(_secretCode);
            _RefreshSelection();
        }

        private void LateUpdate()
        {
            if (_inputFieldIsClosing)
            {
                _freezeSelection = false;
            }
        }

        [UsedImplicitly]
        public void BtnConfirm()
        {
            enterCodePanel.SetActive(false);
            messagePanel.SetActive(true);
            messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_loadingTag);
            // The code is cleared as soon as any response arrives, which also disables submit.
            GameManagers.PlayFab.SubmitSecretCode(SecretCode,
                r =>
                {
                    if (_canceled)
                    {
                        return;
                    }

                    SecretCode = string.Empty;
                    if (r == PlayFabManager.SecretCodeReturnCodes.Success)
                    {
                        // A false status check leaves the network message showing and does not
                        // return to the entry panel.
                        GameManagers.PlayFab.CheckPlayerStatus(chkResult =>
                        {
                            if (chkResult)
                            {
                                messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_successTag);
                                // Pending loot is confirmed before the entry panel returns.
                                // Otherwise the panel returns after messageWaitTime.
                                if (GameManagers.PlayFab.PendingLoot)
                                {
                                    StartCoroutine(_LootPendingRoutine());
                                }
                                else
                                {
                                    StartCoroutine(_DelayedCallRoutine(messageWaitTime, () =>
                                    {
                                        enterCodePanel.SetActive(true);
                                        messagePanel.SetActive(false);
                                        _RefreshSelection();
                                    }));
                                }
                            }
                            else
                            {
                                messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_fail);
                            }
                        });
                    }
                    else
                    {
                        // Return codes not listed here keep the loading text. Every non-success
                        // result returns to entry after messageWaitTime.
                        switch (r)
                        {
                            case PlayFabManager.SecretCodeReturnCodes.NoResponse:
                                messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_fail);
                                break;
                            case PlayFabManager.SecretCodeReturnCodes.ExpiredOrInvalid:
                                messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_expiredTag);
                                break;
                        }

                        StartCoroutine(_DelayedCallRoutine(messageWaitTime, () =>
                        {
                            enterCodePanel.SetActive(true);
                            messagePanel.SetActive(false);
                            _RefreshSelection();
                        }));
                    }
                });
        }

        private void _ActivateInputField()
        {
            // With a gamepad, the platform keyboard is tried first, with the same 20-character cap
            // as the inline field. If it cannot be shown, the inline field is used instead.
            if (ReInput.controllers.GetLastActiveControllerType()==ControllerType.Joystick)
            {
                if (PlatformManager.Instance.API.ShowOnScreenKeyboard(PlatformAPI.KeyboardTextType.Normal,
                    PlatformAPI.KeyboardLineMode.Single, "", 20, SecretCode,
                    _EndOnScreenEdit))
                {
                    return;
                }
            }
            // Freezes the base menu's selection while typing and clears the closing flag so
            // LateUpdate stops releasing it.
            _freezeSelection = true;
            _inputFieldIsClosing = false;            
            inputField.gameObject.SetActive(true);
            inputField.text = SecretCode;
            inputField.ActivateInputField();                        
            // These listeners are removed with RemoveAllListeners on close, so reopening the field
            // does not stack them.
            inputField.onEndEdit.AddListener(_EndEdit);
            inputField.onValueChanged.AddListener((s) =>
            {
                SecretCode = s;
            });
            // The validator runs once per typed character, and the length limit matches the
            // keyboard's 20.
            inputField.onValidateInput = _OnValidateInput;
            inputField.characterLimit = 20;
            _lastValidSelection = inputButton.gameObject;
            inputButton.gameObject.SetActive(false);
        }

        private void _EndEdit(string text)
        {
            _DeactivateInputField();
        }
        
        /// <summary>
        /// Shared close path for end of edit, Back, a typed space and the on-screen keyboard
        /// result. It also shows inputButton again.
        /// </summary>
        private void _DeactivateInputField()
        {
            _inputFieldIsClosing = true;
            inputField.onEndEdit.RemoveAllListeners();
            inputField.onValueChanged.RemoveAllListeners();
            inputField.DeactivateInputField();
            inputField.gameObject.SetActive(false);
            inputButton.gameObject.SetActive(true);
        }

        [UsedImplicitly]
        public override void OnBackPressed()
        {
            // While the field is open, Back only closes the field and the menu stays.
            if (_freezeSelection)
            {
                _DeactivateInputField();
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// Returning '\0' drops the character. A space closes the field; 'a' becomes 'A' and is
        /// kept; '-' is dropped.
        /// </summary>
        private char _OnValidateInput(string text, int charIndex, char addedChar)
        {
            if (addedChar == ' ')
            {
                _DeactivateInputField();
                return '\0';
            }

            char upperChar = char.ToUpper(addedChar);
            if (_chars.Contains(upperChar))
            {
                return upperChar;
            }

            return '\0';
        }

        /// <summary>
        /// A cancelled keyboard keeps the previous code. Text from a confirmed keyboard goes
        /// through the setter's upper-casing but not through _OnValidateInput.
        /// </summary>
        private void _EndOnScreenEdit(bool valid, string text)
        {
            if (valid)
            {
                SecretCode = text;
            }    
            _DeactivateInputField();
        }
        
        private IEnumerator _DelayedCallRoutine(float delay, Action onCall)
        {
            yield return new WaitForSecondsRealtime(delay);
            onCall?.Invoke();
        }

        /// <summary>
        /// Polls once per frame until the callback reports success or failure, or until
        /// operationWaitTime of scaled frame time runs out; with 5 that is about 300 frames at 60
        /// fps. On failure it shows the network message, waits messageWaitTime and closes the menu.
        /// </summary>
        private IEnumerator _LootPendingRoutine()
        {
            bool fail = false;
            bool lootPending = true;
            GameManagers.PlayFab.ConfirmLootReceived(success =>
            {
                if (_canceled)
                {
                    return;
                }

                lootPending = !success;
                if (!success)
                {
                    fail = true;
                }
            });
            float authT = operationWaitTime;
            while (!fail && lootPending)
            {
                authT -= Time.deltaTime;
                if (authT <= 0f)
                {
                    fail = true;
                }

                yield return null;
            }

            enterCodePanel.SetActive(true);
            messagePanel.SetActive(false);
            if (fail)
            {
                messageText.text = LocalizationManager.Instance.TryGetLocalizedText(c_fail);
                yield return new WaitForSecondsRealtime(messageWaitTime);
                Close();
            }
        }
    }
}
