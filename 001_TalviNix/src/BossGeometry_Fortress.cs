/*
 * Drives the fortress boss's extra bones, mouths animator and sounds. AnimationEventHandler maps
 * custom event ids 100 to 103 and some base events onto the main and mouths animators, stores a
 * look direction, and on a special attack starts blending the platform toward that direction.
 * LateUpdate runs after animation: it turns the platform bone by the blend factor and points the
 * eye bones at the target or, during a special attack, at the tracked rage projectiles, stretching
 * gaze lines to them. ObstacleSpawned keeps one looping coroutine alive that fades the obstacle
 * sound in while spawns keep arriving and out once they stop.
 */
using Bolt;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using TalviNix;

namespace TalviNix
{
using Command = BossGeometry.AnimationEvent;

  public class BossGeometry_Fortress : BossGeometry
  {
    public const int c_AnimationEvent_SpawnMinion = 100;
    public const int c_AnimationEvent_LookAtTarget = 101;
    public const int c_AnimationEvent_AttackLeft = 102;
    public const int c_AnimationEvent_AttackRight = 103;

    [Header("Fortress Params")]
    public Animator mouthsAnimator;
    public Transform platformBone;
    public float platformBlendTime = 0.4f;
    public float platformLerpSpeed = 0.3f;
    public Transform eyeBone;
    public Transform leftEyeBone;
    public Transform rightEyeBone;

    [Header("Obstacles")]
    public AudioSource obstacleSpawnSource;
    public AudioClip obstacleSpawnSound;
    public float obstacleSpawnSoundPlayTime = 0.4f;
    public float obstacleSpawnSoundFadeTime = 0.1f;

    [Header("Minion Sounds")]
    public AudioSource minionSource;

    public LineRenderer[] rageGaze;

    protected const string param_trigger_spawn = "Spawn";
    protected const string param_mouth_id = "Mouth";
    protected const string param_attk_left= "AttackLeft";
    protected const string param_attk_right = "AttackRight";

    float _lastSpawnTime = 0;
    Vector3 _lookDirection = Vector3.zero;

    Vector3 _bonesLookDir = Vector3.zero;
    /// <summary>
    /// Fixed rotation offsets are multiplied after each LookRotation so the bones' own axes line up
    /// with the look direction. The platform offset is also used for the main eye.
    /// </summary>
    Quaternion _adjustRotationPlatform;
    Quaternion _adjustRotationSpitters;
    /// <summary>
    /// Index 0 is the left eye's projectile and index 1 the right's. TrackRageFx fills them and the
    /// special-attack event clears them.
    /// </summary>
    Transform[] _rageProjectiles;

    public Vector3 bodyUp = Vector3.up;
    public Vector3 gunUp = Vector3.up;

    /// <summary>
    /// Blend weight from 0 to 1 for overriding the animated platform rotation. At 0 the animated
    /// pose is left as it is.
    /// </summary>
    float _blendPlatformDirection;
    Quaternion _prevPlatformRotation;
    Coroutine _fadeSpawnSourceRoutine;
    Coroutine _obstacleSpawnRoutine;

    protected override void Start()
    {
      base.Start();

      _adjustRotationPlatform = Quaternion.Euler(-90, 0f, 0f);
      _adjustRotationSpitters = Quaternion.Euler(90, 0f, 90f);

      _rageProjectiles = new Transform[2];
    }

    void LateUpdate()
    {
      if (_blendPlatformDirection != 0)
      {
        // The target itself moves from last frame's target at platformLerpSpeed × deltaTime. At
        // 0.3 and 60 fps that is 0.005 of the way per frame, which gives a slow turn that the
        // blend then weights.
        Quaternion newTarget = Quaternion.Slerp(_prevPlatformRotation, Quaternion.LookRotation(_lookDirection) * _adjustRotationPlatform, platformLerpSpeed * Time.deltaTime);
        platformBone.rotation = Quaternion.Slerp(platformBone.rotation, newTarget, _blendPlatformDirection);

        _prevPlatformRotation = newTarget;
      }

      if (_specialAttacking)
      {
        if (_rageProjectiles[0] != null)
        {
          // Each eye turns to face its tracked projectile, and its gaze line runs from eye to
          // projectile. A side with no projectile keeps its last rotation.
          VectorMath.V3Sub(_rageProjectiles[0].position, leftEyeBone.position, out _bonesLookDir);
          leftEyeBone.rotation = Quaternion.LookRotation(_bonesLookDir.normalized) * _adjustRotationSpitters;

          rageGaze[0].SetPosition(0, leftEyeBone.position);
          rageGaze[0].SetPosition(1, _rageProjectiles[0].position);
        }
        if (_rageProjectiles[1] != null)
        {
          VectorMath.V3Sub(_rageProjectiles[1].position, rightEyeBone.position, out _bonesLookDir);
          rightEyeBone.rotation = Quaternion.LookRotation(_bonesLookDir.normalized) * _adjustRotationSpitters;

          rageGaze[1].SetPosition(0, rightEyeBone.position);
          rageGaze[1].SetPosition(1, _rageProjectiles[1].position);
        }
      }
      else
      {
        // Outside a special attack, both side eyes follow _targetPos.
        VectorMath.V3Sub(_targetPos, leftEyeBone.position, out _bonesLookDir);
        leftEyeBone.rotation = Quaternion.LookRotation(_bonesLookDir.normalized) * _adjustRotationSpitters;

        VectorMath.V3Sub(_targetPos, rightEyeBone.position, out _bonesLookDir);
        rightEyeBone.rotation = Quaternion.LookRotation(_bonesLookDir.normalized) * _adjustRotationSpitters;
      }

      // The main eye follows the target in every state.
      VectorMath.V3Sub(_targetPos, eyeBone.position, out _bonesLookDir);
      eyeBone.rotation = Quaternion.LookRotation(_bonesLookDir.normalized) * _adjustRotationPlatform;
    }

    public override void AnimationEventHandler(int eventId, IEventData data)
    {
      // The base handler runs first, so the SpecialAttack case below reads _specialAttacking after
      // the base has handled the event.
      base.AnimationEventHandler(eventId, data);

      switch (eventId)
      {
        case c_AnimationEvent_AttackRight:
          animator.SetTrigger(param_attk_right);
          break;
        case c_AnimationEvent_AttackLeft:
          animator.SetTrigger(param_attk_left);
          break;

        case c_AnimationEvent_SpawnMinion:
          // Mouth ids sent to the animator are one-based, so event value 0 selects mouth 1.
          int mouthId = ((IntEventData)data).value + 1;
          mouthsAnimator.SetTrigger(param_trigger_spawn);
          mouthsAnimator.SetInteger(param_mouth_id, mouthId);
          break;

        case c_AnimationEvent_LookAtTarget:
          _lookDirection = ((Vector3EventData)data).value;
          break;

        case (int)Command.Greet:
          mouthsAnimator.SetTrigger(param_greet);
          break;

        case (int)Command.SpecialAttack:
          // Both tracked projectiles are cleared at the start and the end of a special attack.
          // When active, smoothing starts from the platform's current pose and blends in over
          // platformBlendTime. Otherwise it blends back out.
          _rageProjectiles[0] = _rageProjectiles[1] = null;
          if (_specialAttacking)
          {
            _prevPlatformRotation = platformBone.rotation;
            StartCoroutine(_LerpPlatformBlendFactor(0, 1));
          }
          else
          {
            StartCoroutine(_LerpPlatformBlendFactor(1, 0));
          }
          break;
      }
    }

    /// <summary>
    /// Passes silent as false whatever the argument is. It takes over the old geometry's minion
    /// audio source and reparents it here, and the cast expects the old geometry to be a fortress
    /// geometry.
    /// </summary>
    public override void OnGeometryChanged(AvatarGeometry oldGeometry, bool silent = false)
    {
      base.OnGeometryChanged(oldGeometry, false);
      minionSource = ((BossGeometry_Fortress)oldGeometry).minionSource;
      ((BossGeometry_Fortress)oldGeometry).minionSource.transform.SetParent(transform);
    }

    /// <summary>
    /// Null minions are ignored. Without a minion source, the minion keeps its own attack-sound
    /// source.
    /// </summary>
    public void RegisterMinion(MinionGeometry minionGeometry)
    {
      if (minionGeometry == null)
        return;

      if (minionSource)
      {
        minionGeometry.attackSoundsSource = minionSource;
      }
    }

    /// <summary>
    /// Each spawn refreshes the timestamp. The sound routine is started once and then loops for the
    /// object's life.
    /// </summary>
    public void ObstacleSpawned()
    {
      _lastSpawnTime = Time.time;

      if (_obstacleSpawnRoutine == null)
      {
        _obstacleSpawnRoutine = StartCoroutine(ObstacleSpawnRoutine());
      }
    }

    /// <summary>
    /// Turning tracking off only hides the line. The projectile reference stays until the next
    /// special-attack event clears it.
    /// </summary>
    public void TrackRageFx(int side, bool track, Transform t)
    {
      if (track)
      {
        rageGaze[side].enabled = true;
        _rageProjectiles[side] = t;
      }
      else
      {
        rageGaze[side].enabled = false;
      }
    }

    IEnumerator ObstacleSpawnRoutine()
    {
      bool spawnSoundPlaying = false;
      obstacleSpawnSource.clip = obstacleSpawnSound;

      // Polled every frame. It plays and fades in while a spawn happened within
      // obstacleSpawnSoundPlayTime, and fades out once that long passes with no new spawn. Any
      // running fade is stopped before a new one starts.
      while (true)
      {
        if (spawnSoundPlaying)
        {
          if (Time.time - _lastSpawnTime > obstacleSpawnSoundPlayTime)
          {
            if (_fadeSpawnSourceRoutine != null)
            {
              StopCoroutine(_fadeSpawnSourceRoutine);
            }

            _fadeSpawnSourceRoutine = StartCoroutine(FadeAudioSource(obstacleSpawnSource, false, obstacleSpawnSoundFadeTime));
            spawnSoundPlaying = false;
          }
        }
        else
        {
          if (Time.time - _lastSpawnTime < obstacleSpawnSoundPlayTime)
          {
            obstacleSpawnSource.Play();

            if (_fadeSpawnSourceRoutine != null)
            {
              StopCoroutine(_fadeSpawnSourceRoutine);
            }

            _fadeSpawnSourceRoutine = StartCoroutine(FadeAudioSource(obstacleSpawnSource, true, obstacleSpawnSoundFadeTime));
            spawnSoundPlaying = true;
          }
        }

        yield return null;
      }
    }

    IEnumerator FadeAudioSource(AudioSource source, bool fadeIn, float fadeTime)
    {
      // A null source, or one already at the target volume, needs no fade.
      if (source == null || (fadeIn && source.volume == 1) || (!fadeIn && source.volume == 0))
      {
        yield break;
      }

      float initialVolume = source.volume;
      float targetVolume = (fadeIn ? 1 : 0);

      // Fade time scales with the volume left to cover, so fading in from 0.4 with fadeTime 0.1
      // takes 0.06 s.
      fadeTime = fadeIn ? (1 - source.volume) * fadeTime : (source.volume) * fadeTime;

      float time = 0;
      while (time < fadeTime)
      {
        float t = time / fadeTime;
        source.volume = Mathf.Lerp(initialVolume, targetVolume, t);

        time += Time.deltaTime;
        yield return null;
      }

      // The volume is set exactly at the end, and a fade-out also stops playback.
      source.volume = (fadeIn ? 1 : 0);
      if (!fadeIn)
      {
        source.Stop();
      }
    }

    IEnumerator _LerpPlatformBlendFactor(float start, float end)
    {
      float startTime = Time.time;
      float t = 0;

      do
      { 
        // Progress is based on elapsed Time.time, so with platformBlendTime 0.4 the factor reaches
        // 0.5 after 0.2 s. The body runs at least once, and the value is set exactly to end
        // afterwards.
        t = (Time.time - startTime) / platformBlendTime;
        _blendPlatformDirection = Mathf.Lerp(start, end, t);
        yield return null;
      }
      while (t < 1);

      _blendPlatformDirection = end;
    }
  }
}
