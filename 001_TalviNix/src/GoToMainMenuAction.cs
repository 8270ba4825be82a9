/*
 * Switches to the menu game state by activating GameStateMenu.
 */
namespace TalviNix
{
    using Gameplay;
    using Game;

    public class GoToMainMenuAction : Action
    {
        public override void Run()
        {
            GameState<GameStateMenu>.Activate();
        }
    }
}
