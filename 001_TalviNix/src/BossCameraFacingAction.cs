/*
 * Turns the boss to face the game camera over time. Run starts a coroutine that takes over the
 * boss's rotation and slerps it from its current rotation toward a look-at-camera rotation along a
 * curve. When the turn ends, it hands rotation control back to the boss.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;
    using Gameplay;

    public class BossCameraFacingAction : Action
    {
        public AnimationCurve bossFacingCurve;

        public override void Run()
        {
            base.Run();

            StartCoroutine(_FacingRoutine());
        }

        private IEnumerator _FacingRoutine()
        {
            // The turn lasts as long as the time of the curve's last key, so the curve needs at
            // least one key.
            var t = bossFacingCurve.keys[bossFacingCurve.length - 1].time;
            var maxTime = t;

            BossController.instance.overrideRotation = true;
            var initialRotation = BossController.instance.MyRigidbody.rotation;
            // The target rotation is computed once, so the boss does not follow the camera if it
            // moves during the turn.
            var targetRotation = Quaternion.LookRotation((GameCamera.instance.transform.position - BossController.instance.transform.position).WithY(0));

            while (t > 0 && BossController.instance != null)
            {
                // t counts down, but the curve is read at elapsed time maxTime - t, so it plays
                // from its start to its end.
                BossController.instance.SetRotation(Quaternion.Slerp(initialRotation, targetRotation, bossFacingCurve.Evaluate(maxTime - t)));
                t -= Time.deltaTime;
                yield return null;
            }

            if (BossController.instance != null)
                BossController.instance.overrideRotation = false;
        }
    }
}
