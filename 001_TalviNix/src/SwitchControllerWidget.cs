/*
 * Shows one controller slot. Setup stores the slot id and wires the assign button to report that
 * id. SetJoystick hides any shown controller sprite and turns the LEDs off before picking a sprite
 * again.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class SwitchControllerWidget : MonoBehaviour
    {
        public Image[] controllerSprites;
        public Color ledOn = Color.green;
        public Color ledOff = Color.gray;
        public Image[] leds;
        public Button assignButton;

        int _activeControllerType = -1;
        int _id;

        public void Setup(int id, Action<int> assignClickedCallback)
        {
            _id = id;
            // Each Setup call adds another listener, and every listener reads the _id field at
            // click time, so a later Setup changes the id that earlier listeners report too.
            assignButton.onClick.AddListener(() =>
            {
                assignClickedCallback?.Invoke(_id);
            });
        }

        public void SetJoystick(Joystick j)
        {
            if (_activeControllerType != -1)
            {
                controllerSprites[_activeControllerType].gameObject.SetActive(false);
                for (int i = 0; i < 4; i++)
                {
                    leds[i].color = ledOff;
                }
                _activeControllerType = -1;
            }

            if (j == null)
            {
                _activeControllerType = 0;                
                controllerSprites[_activeControllerType].gameObject.SetActive(true);                
            }
        }
    }
}
