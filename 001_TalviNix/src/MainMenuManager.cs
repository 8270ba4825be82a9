/*
 * Scene menu manager for the main menu. It shows the main menu on Start and holds the wheel
 * animator, the scene events, and the wheel options with their colours and scale factors.
 * MainMenu_Wheel reaches these by casting MenuManager.Instance to this type.
 */
using System.Collections.Generic;
using Rewired;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix
{
    public class MainMenuManager : MenuManager
    {
        [Header("References")]
        public Animator wheelAnim;
        public Text vikingNameText;
        public AnimatorEventReceiver animReciver;

        [Header("Actions and Events")]
        public UnityEvent goCustomViking;
        public UnityEvent goCustomBoss;
        public UnityEvent goWheelSelection;

        [Header("Wheel Options")]
        public List<MenuWheelOption> wheelOptions;
        public Color normal_color_back;
        public Color hover_color_back;
        public Color normal_color_front;
        public Color hover_color_front;
        public Color highlight_color;

        private Vector3 initial_scale;

        public float scale_factor = 1.2f;
        public float scale_factor_back = 0.8f;

        void Start()
        {
            MainMenu.Show();
        }
    }
}
