/*
 * Holds references to the in-game status, timer, victory and defeat texts and the return-to-lobby
 * button, with no logic.
 */
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class MenuGame : MonoBehaviour
    {
        public Text statusText;
        public Text timerText;
        public Text victoryText;
        public Text defeatText;
        public Button returnToLobbyButton;
    }
}
