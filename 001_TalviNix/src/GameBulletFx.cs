/*
 * Plays a projectile effect that flies in a straight line from a start point at a fixed velocity
 * for a set time. PlayFx unpacks the play data and starts the coroutine. The coroutine resets
 * particles and trails, then moves the object either through an attached RectiliniarMotion or by
 * stepping its position each frame. When the time runs out or StopFx is called, trails are cleared
 * and emission and sound stop; the pool sees the instance as free once no particles remain alive.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
  public class GameBulletFx : MonoBehaviour, IGameFx, IPoolable
  {
    public ParticleSystem particleSys;
    public TrailRenderer[] trails;

    [Header("Sounds")]
    public AudioSource audioSource;
    public AudioClipList sounds;

    protected Coroutine _bulletRoutine;

    public float AliveTimeOverride { get { return -1f; } }

    RectiliniarMotion _rectiliniarMotion;
    Vector3[] _motionData;
    void Awake()
    {
      particleSys.Stop(true);
      StopSound();

      _rectiliniarMotion = GetComponent<RectiliniarMotion>();

      if (_rectiliniarMotion != null)
      {
        // A two-slot buffer holding the position and then the velocity, reused for every shot
        // instead of allocating one per play.
        _motionData = new Vector3[2];
      }
    }

    private void OnDestroy()
    {
      if(_bulletRoutine != null)
        StopCoroutine(_bulletRoutine);

      particleSys.Stop(true, ParticleSystemStopBehavior.StopEmitting);
      StopSound();
    }

    bool IPoolable.IsAvailable()
    {
      // Emission stops before the particles die, so the instance stays unavailable until the last
      // ones fade.
      return !particleSys.IsAlive(true);
    }

    public bool PlayFx(GameFxManager.PlayFxData fxData)
    {
      if (fxData.data != null)
      {
        // data[0] is the start and data[1] the velocity; only the x of data[2] is used, as the
        // lifetime in seconds.
        Vector3 start = fxData.data[0];
        Vector3 velocity = fxData.data[1];
        float maxAliveTime = fxData.data[2].x;

        _bulletRoutine = StartCoroutine(_BulletRoutine(start, velocity, maxAliveTime));
        return true;
      }
      return false;
    }

    bool IGameFx.StopFx(GameFxManager.StopFxData fxData)
    {
      if (_bulletRoutine != null)
        StopCoroutine(_bulletRoutine);

      particleSys.Stop(true, ParticleSystemStopBehavior.StopEmitting);

      if (_rectiliniarMotion)
      {
        _rectiliniarMotion.Stop();
      }

      for (int i = 0; i < trails.Length; ++i)
      {
        trails[i].Clear();
      }

      StopSound();
      return true;
    }

    bool IGameFx.Command(GameFxManager.CommandFxData data)
    {
      return true;
    }

    protected void PlaySound()
    {
      if (audioSource && sounds)
      {
        sounds.Play(ref audioSource, false);
      }
    }

    protected void StopSound()
    {
      if (audioSource)
      {
        audioSource.Stop();
      }
    }

    IEnumerator _BulletRoutine(Vector3 start, Vector3 velocity, float maxAliveTime)
    {
      PlaySound();

      transform.position = start;
      // The object faces along its velocity, so the trails and particles point the way it travels.
      transform.rotation = Quaternion.LookRotation(velocity, transform.up);

      if (particleSys)
      {
        // Clearing leftovers before playing stops particles and trails from a previous shot from
        // appearing at the new start.
        particleSys.Clear(true);
      }

      if (trails.Length != 0)
      {
        for (int i = 0; i < trails.Length; ++i)
        {
          trails[i].Clear();
        }
      }

      if (particleSys)
      {
        particleSys.Play(true);
      }

      if (_rectiliniarMotion != null)
      {
        _motionData[0] = this.transform.position;
        _motionData[1] = velocity;

        _rectiliniarMotion.Setup(_motionData);
        _rectiliniarMotion.Play();

        yield return new WaitForSeconds(maxAliveTime);
      }
      else
      {
        float time = 0;
        while (time < maxAliveTime)
        {
          // Example: a velocity of (0, 0, 10) and a lifetime of 0.5 move it about 5 units forward,
          // split across frames by deltaTime.
          transform.position = transform.position + velocity * Time.deltaTime;
          time += Time.deltaTime;
          yield return null;
        }
      }

      for (int i = 0; i < trails.Length; ++i)
      {
        trails[i].Clear();
      }

      if (particleSys)
      {
        particleSys.Stop(true, ParticleSystemStopBehavior.StopEmitting);
      }

      StopSound();
    }
  }
}
