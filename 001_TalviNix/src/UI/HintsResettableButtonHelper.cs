/*
 * Enables the reset button only when the current match mode is an ILearningMode reporting at least
 * one cleared hint. Any other mode, or none, leaves it disabled.
 */
using TalviNix.Game;
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{

    public class HintsResettableButtonHelper: MonoBehaviour
    {

        public Button resetButton;

        /// <summary>
        /// Rechecks on every enable, so hints cleared while hidden are reflected.
        /// </summary>
        private void OnEnable()
        {
            CheckHints();
        }

        public void CheckHints()
        {
       
            ILearningMode learningMode = GameManagers.Match.Mode as ILearningMode;
            if (learningMode != null)
            {
                resetButton.interactable = (learningMode.GetClearedHintsCount() > 0);
            }
            else
            {
                resetButton.interactable = false;
            }
        
        }

    }
}
