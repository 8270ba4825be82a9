/*
 * Timed motion that moves the minion along the controller's Direction rather than its facing. The
 * direction is normalized once at the start, so changes during the motion are ignored. Agent
 * velocity follows the speed curve for the duration, then is zeroed and the controller stops.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
  public class MinionTargetMotionBehaviour : MinionMotionBehaviour
  {
    Animator _minionAnimator;

    // Actor Interface
    public override void Initialize(MinionMotionController controller)
    {
      base.Initialize(controller);

      _minionAnimator = (_motionController.Minion.Geometry as MinionGeometry).minionAnimator;
    }

    public override void Stop()
    {
      base.Stop();

      // Restores the agent steering that _MotionRoutine turned off.
      _agent.updateRotation = true;
    }
      
    protected override IEnumerator _MotionRoutine()
    {
      _agent.enabled          = true;
      _agent.isStopped        = false;
      _motionController.Minion.MovementState  = false;
      _agent.updateRotation   = false;
      Vector3 normalizedDirection = _motionController.Direction.normalized;

      AnimationCurve speedCurve = _parameters.speedCurve;

      float time = 0;
      do
      {
        _agent.velocity = normalizedDirection * _speed * speedCurve.Evaluate(time / _parameters.duration);
        time += Time.deltaTime;

        yield return null;
      }
      while (time < _parameters.duration);

      _agent.velocity = Vector3.zero;
      _motionController.Stop();
    }
  }
}
