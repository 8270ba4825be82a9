/*
 * Plays the configured focus event on the shared game camera instance.
 */
namespace TalviNix
{
    using Gameplay;

    public class GameCameraFocusAction : Action
    {
        public GameCamera.GameCameraEvent focusEvent;

        public override void Run()
        {
            GameCamera.instance.PlayEvent(focusEvent);
        }
    }
}
