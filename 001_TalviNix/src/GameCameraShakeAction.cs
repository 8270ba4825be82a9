/*
 * Shakes the shared game camera with a curve picked at random from the configured set.
 */
namespace TalviNix
{
    using Gameplay;

    public class GameCameraShakeAction : Action
    {
        public CurveSet cameraShake;

        public override void Run()
        {
            base.Run();

            GameCamera.instance.Shake(cameraShake.GetRandomCurve());
        }
    }
}
