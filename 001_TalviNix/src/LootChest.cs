/*
 * Opens the chest once, the first time the Rewired system player presses openActionName. After
 * that IsOpen stays true. The animator trigger fires only if an animator is assigned.
 */
using Rewired;
using UnityEngine;

namespace TalviNix
{
    public class LootChest : MonoBehaviour
    {
        public Animator chestAnimator;
        public string openActionName = "UIGlobalSubmit";

        bool _isOpen;

        public bool IsOpen { get { return _isOpen; } }

        void Update()
        {
            if (!_isOpen && ReInput.players.SystemPlayer.GetButtonDown(openActionName))
            {
                if (chestAnimator)
                {
                    chestAnimator.SetTrigger("Open");
                }
                _isOpen = true;
            }
        }
    }
}
