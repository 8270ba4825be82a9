/*
 * Status overlay whose two methods recolour the dots widget and set a fixed English line for the
 * connecting and searching phases. OnAbort returns to the menu game state and hides the overlay.
 */
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class SearchingForGameMenu : FadeMenu<SearchingForGameMenu>
    {
        public DotsGrid dotsWidget;
        public Text text;

        public void Connecting()
        {
            dotsWidget.eventColor = Color.green;
            text.text = "Connecting ...";
        }

        public void Searching()
        {
            dotsWidget.eventColor = Color.red;
            text.text = "Searching for a game...";
        }

        public void OnAbort()
        {
            GameState<GameStateMenu>.Activate();
            Hide();
        }
    }
}
