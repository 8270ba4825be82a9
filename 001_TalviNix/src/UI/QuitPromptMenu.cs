/*
 * Confirming the prompt quits the application through Application.Quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix.UI
{
    public class QuitPromptMenu : SimpleMenu<QuitPromptMenu>
    {
        public void OnConfirmExitMenu()
        {
            Application.Quit();
        }
    }
}
