/*
 * Base timed motion for a minion. Initialize caches the controller, transform and NavMeshAgent,
 * and looks up parameters by the asset reference's name. Play picks the speed, using SpeedOverride
 * when it is nonzero, and starts _MotionRoutine. The routine drives agent velocity along the
 * minion's forward from the speed curve for the parameter duration, then zeroes it and stops
 * through the controller. Stop cancels the routine.
 */
using System.Collections;
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
  public class MinionMotionBehaviour : MonoBehaviour
  {
    public int id;
    public DataAssetReference parameters;

    protected MinionMotionController    _motionController;
    protected MinionMotionParameters    _parameters;
    protected Transform                 _minionTransform;
    protected NavMeshAgent              _agent;
    /// <summary>
    /// Zero means no override; any other value, even a negative one, replaces the parameter speed
    /// in Play.
    /// </summary>
    public float SpeedOverride { get; set; }
    protected float                     _speed;

    public MinionMotionParameters Parameters => _parameters;

    // Actor Interface
    public virtual void Initialize(MinionMotionController controller)
    {
      _motionController   = controller;
      _minionTransform    = _motionController.Minion.transform;
      _agent              = _motionController.Minion.NavAgent;

      _parameters         = MatchMode.Parameters.GetMinionMotion(parameters.name);
    }

    public virtual void Play()
    {
      _speed = _parameters.speed;
      if (SpeedOverride != 0)
      {
        _speed = SpeedOverride;
      }

      StartCoroutine(_MotionRoutine());
    }

    public virtual void Stop()
    {
      StopAllCoroutines();
    }

    /// <summary>
    /// A linear curve from 0 to 1 yields 5.5 / 11 = 0.5.
    /// </summary>
    public float GetAvgSpeedMultiplier()
    {
      float multi = 0f;
      // Eleven samples at t = 0, 0.1 … 1.0, which is why the sum is divided by 11.
      for (int i = 0; i <= 10; i++)
      {
        multi += _parameters.speedCurve.Evaluate(i / 10f);
      }

      multi        /= 11f;
      return multi;
    }

    protected virtual void Start() { }

    protected virtual IEnumerator _MotionRoutine()
    {
      _agent.enabled          = true;
      _agent.isStopped        = false;
      _motionController.Minion.MovementState  = false;
      _agent.updateRotation   = false;

      AnimationCurve speedCurve = _parameters.speedCurve;

      float time = 0;
      // The do-while applies velocity for at least one frame and reapplies it every frame.
      do
      {
        _agent.velocity = _minionTransform.forward * _speed * speedCurve.Evaluate(time / _parameters.duration);
        time += Time.deltaTime;

        yield return null;
      }
      while (time < _parameters.duration);

      _agent.velocity = Vector3.zero;
      // Stopping through the controller also clears its current motion, which in turn stops this
      // coroutine.
      _motionController.Stop();
    }
  }
}
