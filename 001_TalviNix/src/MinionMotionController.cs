/*
 * Owns a set of motion behaviours and runs at most one at a time, chosen by id. Initialize must
 * run before Play so each behaviour has its controller and parameters.
 */
using UnityEngine;

namespace TalviNix
{
  public class MinionMotionController : MonoBehaviour
  {
    public MinionMotionBehaviour[]    behaviours;

    protected MinionMotionBehaviour   _currentMotion;
    protected BaseMinion              _minion;
    public BaseMinion Minion
    {
      get
      {
        if (_minion == null)
        {
          _minion = GetComponent<BaseMinion>();
        }
        return _minion;
      }
    }

    public Vector3 Direction { get; set; }
    public bool IsPlaying => _currentMotion != null;

    public void Initialize()
    {
      for (int i = 0; i < behaviours.Length; ++i)
      {
        behaviours[i].Initialize(this);
      }
    }

    public void Play(int motionId)
    {
      // Replaying the current id is ignored, so a running motion is not restarted.
      if (_currentMotion != null && motionId == _currentMotion.id)
      {
        return;
      }

      MinionMotionBehaviour motion = GetMotion(motionId);
      // An unknown id leaves the current motion running.
      if (motion != null)
      {
        Stop();

        _currentMotion = motion;
        _currentMotion.Play();
      }
    }

    public void Stop()
    {
      if (_currentMotion != null)
      {
        _currentMotion.Stop();
        // Cleared after stopping so IsPlaying turns false.
        _currentMotion = null;
      }
    }

    // Getters
    public MinionMotionBehaviour GetMotion(int motionId)
    {
      // If ids repeat, the first matching behaviour wins.
      return System.Array.Find(behaviours, b => b.id == motionId);
    }

    public T GetMotion<T>(int motionId) where T : MinionMotionBehaviour
    {
      MinionMotionBehaviour m = GetMotion(motionId);

      if (m != null)
      {
        // Returns null when the motion exists but is of another type.
        return m as T;
      }

      return default(T);
    }
  }
}
