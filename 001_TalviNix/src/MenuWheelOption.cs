/*
 * Inspector data for one wheel entry: its select and activate trigger names, the action it runs,
 * and its UI elements.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    [Serializable]
    public class MenuWheelOption
    {
        public string animTrigSelect;
        public string animTrigActivate;

        public MenuWheelAction wheelAction;
        public Text title;
        public Button button;

        public float activationTime = 1f;
    }
}
