/*
 * Handles the finish menu's buttons: replay sets the match state to READY, rematch sends Rematch
 * to the match mode object, and exit activates the main menu state.
 */
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class TutorialFinishMenu : SimpleMenu<TutorialFinishMenu>
    {
        public void OnReplay()
        {
            Hide();
            GameManagers.Match.SetState(MatchManager.State.READY);
        }

        public void OnRematch()
        {
            Hide();
            GameManagers.Match.Mode.SendMessage("Rematch", SendMessageOptions.DontRequireReceiver);
        }

        public void OnExit()
        {
            GameState<GameStateMenu>.Activate();
        }
    }
}
