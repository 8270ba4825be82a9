/*
 * Shows a popup while an input action is being remapped. The popup holds the action's localized
 * name, a hint for axis or button input, a keyboard or gamepad image and a countdown bar. Callers
 * open or refill it through the static Show, which copies the given ControlsMappingEntry into the
 * popup's own hidden entry. UpdateMapString later reveals that entry, reparses it and hides the
 * image and countdown. The countdown drains in unscaled time, so it keeps running when the time
 * scale is zero.
 */
using Rewired;
using TalviNix;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class MappingPupupMenu : SimpleMenu<MappingPupupMenu>
    {
        public GameObject keyboardImage;
        public GameObject joystickImage;

        public Image countdownFill;
        /// <summary>
        /// _curTime counts down from _maxTime, and the fill shown is their ratio.
        /// </summary>
        private float _maxTime = 1f;
        private float _curTime;

        [Space]
        public TMP_Text actionNameText;
        public TMP_Text mapMessageText;

        public ControlsMappingEntry mapEntry;

        private const string axisMessageLocale = "menu_input_remap_message_axis";
        private const string buttonMessageLocale = "menu_input_remap_message_button";

        /// <summary>
        /// Acts on the current instance, so the popup must already exist. It switches the popup
        /// from the waiting view to the captured mapping.
        /// </summary>
        public static void UpdateMapString()
        {
            Menu<MappingPupupMenu>.Instance._ShowMapGlyph();
        }

        /// <summary>
        /// Opens the popup only if it is closed, so a second call refills the open popup and
        /// restarts its countdown.
        /// </summary>
        public static void Show(string actionName, ControlsMappingEntry mapEntry, float time)
        {
            if (!IsOpen())
            {
                MappingPupupMenu.Show();
            }
            Menu<MappingPupupMenu>.Instance._Show(actionName, mapEntry, time);
        }

        private void _ShowMapGlyph()
        {
            mapEntry.gameObject.SetActive(true);
            mapEntry.Reparse();

            _HideControllerImage();
            _RefreshCountdown(0f);
        }

        /// <summary>
        /// The parameter shadows the mapEntry field. The caller's entry supplies the controller
        /// type and axis range, while this.mapEntry is the popup's own copy, hidden until
        /// UpdateMapString shows it.
        /// </summary>
        private void _Show(string actionName, ControlsMappingEntry mapEntry, float time)
        {
            _ShowControllerImage(mapEntry.controllerType);

            actionNameText.text = LocalizationManager.Instance.TryGetLocalizedText(actionName);

            // Full-range axes get the axis message, and every other range gets the button message.
            if (mapEntry.axisRange == AxisRange.Full)
                Menu<MappingPupupMenu>.Instance.mapMessageText.text = LocalizationManager.Instance.TryGetLocalizedText(axisMessageLocale);
            else
                mapMessageText.text = LocalizationManager.Instance.TryGetLocalizedText(buttonMessageLocale);

            _RefreshCountdown(time);

            this.mapEntry.gameObject.SetActive(false);
            this.mapEntry.CopyFrom(mapEntry);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (_curTime > 0f)
            {
                _curTime -= Time.unscaledDeltaTime;
                // With a time of 2, after 1 second of unscaled time the fill is 1 / 2 = 0.5.
                countdownFill.fillAmount = _curTime / _maxTime;
            }
        }

        /// <summary>
        /// A time of zero or less hides the fill but leaves _curTime as it is, so OnUpdate keeps
        /// draining it out of view.
        /// </summary>
        private void _RefreshCountdown(float time)
        {
            if (time > 0f)
            {
                _maxTime = time;
                _curTime = time;
                countdownFill.enabled = true;
            }
            else
            {
                countdownFill.enabled = false;
            }
        }

        private void _ShowControllerImage(ControllerType controllerType)
        {
            switch (controllerType)
            {
                // Keyboard and mouse share the keyboard image, and every other controller type
                // shows the joystick image.
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    joystickImage.SetActive(false);
                    keyboardImage.SetActive(true);
                break;
                default:
                    joystickImage.SetActive(true);
                    keyboardImage.SetActive(false);
                break;
            }
        }

        private void _HideControllerImage()
        {
            joystickImage.SetActive(false);
            keyboardImage.SetActive(false);
        }
    }
}
