/*
 * Sidestep motion for a minion. It turns off the agent's own rotation, sets the animator's evade
 * side and fires its trigger. It then drives the NavMeshAgent velocity along the minion's right
 * axis, signed by the side and scaled by the speed curve, for the configured duration. Finally it
 * zeroes the velocity and stops through the controller.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
  public class MinionEvadeBehaviour : MinionMotionBehaviour
  {
    public enum EvadeDirection
    {
      Left, Right
    }

    Animator _minionAnimator;

    public EvadeDirection Direction { get; set; }

    // Actor Interface
    public override void Initialize(MinionMotionController controller)
    {
      base.Initialize(controller);

      _minionAnimator = (_motionController.Minion.Geometry as MinionGeometry).minionAnimator;
    }

    public override void Stop()
    {
      base.Stop();

      _agent.updateRotation = true;
      _minionAnimator.SetFloat("EvadeDirection", 0);
    }
      
    protected override IEnumerator _MotionRoutine()
    {
      _agent.enabled          = true;
      _agent.isStopped        = false;
      _motionController.Minion.MovementState  = false;
      _agent.updateRotation   = false;
      // Left maps to -1 so the velocity points along -right; the same value feeds the animator's
      // EvadeDirection float.
      float direction         = Direction == EvadeDirection.Left ? -1 : 1;
      _minionAnimator.SetFloat("EvadeDirection", direction);
      _minionAnimator.SetTrigger("Evade");

      AnimationCurve speedCurve = _parameters.speedCurve;

      float time = 0;
      do
      {
        _agent.velocity = _minionTransform.right * direction * _parameters.speed * speedCurve.Evaluate(time / _parameters.duration);
        time += Time.deltaTime;

        yield return null;
      }
      while (time < _parameters.duration);

      _agent.velocity = Vector3.zero;
      _motionController.Stop();
    }
  }
}
