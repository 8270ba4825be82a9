/*
 * Streamer settings menu with a streamer-mode toggle and a set of string settings edited in place.
 * Awake binds each item to a SettingsValue<string> field of GameSettings by name and hooks up its
 * button. OnActivate shows the current values and hides every input field. Clicking an item swaps
 * its button for its input field, and with a gamepad it first opens the platform on-screen
 * keyboard. Text is written to the setting as it changes, but it is saved to storage only on back.
 * _ActivateItem is the one place that switches the edited item and locks or unlocks menu
 * selection.
 */
using System;
using TalviNix.Serialization;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;
using System.Reflection;

namespace TalviNix
{
    public class StreamerSettingsMenu : SimpleMenu<StreamerSettingsMenu>
    {
        /// <summary>
        /// settingName must match a public field on GameSettings; if none matches, setting stays
        /// null.
        /// </summary>
        [Serializable]
        public class InPlaceEditItem
        {
            public Button button;
            public UIInputField input;
            public string settingName;
            [NonSerialized]
            public Text buttonText;
            [NonSerialized]
            public SettingsValue<string> setting;
        }

        public GameObject enabledTick;
        public UIButton closeButton;
        public InPlaceEditItem[] editItems;

        private InPlaceEditItem _currentItem;

        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < editItems.Length; i++)
            {
                var editItem = editItems[i];
                editItem.buttonText = editItem.button.GetComponentInChildren<Text>();
                // Reflection lookup by public instance field name; a field of a different type
                // also gives null through the as cast.
                var field = PlatformManager.Instance.GameSettings.GetType().GetField(editItem.settingName);
                if (field != null)
                {
                    editItem.setting = field.GetValue(PlatformManager.Instance.GameSettings) as SettingsValue<string>;
                }
                // Copied on each pass, because a lambda that captured the loop variable i would
                // see its final value.
                var idx = i;
                editItem.button.onClick.AddListener(() =>
                {
                    _OnEditItem(idx);
                });
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _currentItem = null;
            enabledTick.SetActive(PlatformManager.Instance.GameSettings.streamerMode.Value);
            for (int i = 0; i < editItems.Length; i++)
            {
                var editItem = editItems[i];
                if (editItem.setting != null)
                {
                    _SetButtonText(editItem, editItem.setting.Value);
                }
                editItems[i].input.gameObject.SetActive(false);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            PlatformManager.Instance.Storage.SaveSettings();
        }

        public void BtnStreamerEnabled() 
        {
            PlatformManager.Instance.GameSettings.streamerMode.Value = !PlatformManager.Instance.GameSettings.streamerMode.Value;
            enabledTick.SetActive(PlatformManager.Instance.GameSettings.streamerMode.Value);
            _ActivateItem(null);
        }

        private void _OnEditItem(int idx)
        {
            _ActivateItem(editItems[idx]);
        }

        /// <summary>
        /// Passing null ends editing, and activating the item already being edited does nothing.
        /// </summary>
        private void _ActivateItem(InPlaceEditItem item)
        {
            if (item == _currentItem)
            {
                return;
            }

            if (item != null)
            {
                // When a gamepad was the last input used, the platform keyboard is opened first;
                // if it cannot be shown, nothing changes. Its result arrives later through
                // _EndOnScreenEdit. Password fields request keyboard type 1 and all others type 0,
                // with a limit of 256 characters.
                if (ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick)
                {
                    if (!PlatformManager.Instance.API.ShowOnScreenKeyboard((PlatformAPI.KeyboardTextType)(item.input.contentType == InputField.ContentType.Password ? 1 : 0), PlatformAPI.KeyboardLineMode.Single, "", 256, item.setting.Value, _EndOnScreenEdit))
                    {
                        return;
                    }
                }
            }

            // Listeners are cleared before the old field is deactivated and hidden, so that field
            // no longer calls _EndEdit or _ValueChanged.
            if (_currentItem != null)
            {
                _currentItem.input.onEndEdit.RemoveAllListeners();
                _currentItem.input.onValueChanged.RemoveAllListeners();
                _currentItem.input.DeactivateInputField();
                _currentItem.input.gameObject.SetActive(false);
                _currentItem.button.gameObject.SetActive(true);
                _currentItem = null;
            }

            if (item != null)
            {
                if (closeButton)
                {
                    closeButton.enabled = false;
                }
                _freezeSelection = true;
                _currentItem = item;
                _currentItem.input.gameObject.SetActive(true);
                _currentItem.input.text = item.setting.Value;
                _currentItem.input.ActivateInputField();
                _currentItem.input.onEndEdit.AddListener(_EndEdit);
                _currentItem.input.onValueChanged.AddListener(_ValueChanged);
                // The item's button is recorded as the last valid selection before it is hidden.
                _lastValidSelection = _currentItem.button.gameObject;
                _currentItem.button.gameObject.SetActive(false);
            }
            else
            {
                _freezeSelection = false;
                if (closeButton)
                {
                    closeButton.enabled = true;
                }
            }
        }

        private void _EndEdit(string text)
        {
            _ActivateItem(null);
        }

        private void _EndOnScreenEdit(bool valid, string text)
        {
            if (valid)
            {
                _ValueChanged(text);
            }
            _ActivateItem(null);
        }

        /// <summary>
        /// Writes every change straight into the setting; this requires _currentItem to be set.
        /// </summary>
        private void _ValueChanged(string text)
        {
            _currentItem.setting.Value = text;
            _SetButtonText(_currentItem, text);
        }

        private void _SetButtonText(InPlaceEditItem item, string text)
        {
            if (item.input.contentType != InputField.ContentType.Password)
            {
                item.buttonText.text = text;
            }
            else
            {
                // Password values show one mask character per character, so a 5-character value
                // shows as 5 copies of asteriskChar.
                item.buttonText.text = new string(item.input.asteriskChar, text.Length);
            }
        }
    }
}
