/*
 * Extends the boss geometry for the dice boss. Special-attack, death, mega-damage and upgrade
 * events first reset the root bone with a short rotate-and-jump animation before the base handler
 * runs, unless their data is a false BoolEventData. Update watches the root bone's height and
 * fires a ground-hit animator event and a camera shake each time the body comes down after rising
 * above slamResetHeight. The weapon-slot helpers choose slots by the world height of each face
 * pointer and return the slot points moved into world space by the root bone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix;

namespace TalviNix
{
  using Command = BossGeometry.AnimationEvent;

  public class BossGeometry_Dice : BossGeometry
  {
    [Header("Reset Pose Animation")]
    public float resetPoseDuration = 0.5f;

    public AnimationCurve resetPoseRotationCurve;
    public AnimationCurve resetPoseJumpCurve;

    /// <summary>
    /// Set while the reset routine runs; ResetPose checks it to refuse overlapping resets.
    /// </summary>
    protected bool _resettingPose;

    public string meleeGroundHit = "GroundHit";
    public float slamHeight = 0.1f;
    public float slamResetHeight = 0.5f;
    /// <summary>
    /// Armed once the root rises above slamResetHeight and cleared when the ground hit fires, so
    /// each landing fires only once.
    /// </summary>
    bool _resetSlam = false;

    [System.Serializable]
    public class WeaponSlots
    {
      public Transform facePointer;
      /// <summary>
      /// Offsets in the root bone's frame. The helpers rotate them by the root's rotation and add
      /// its position.
      /// </summary>
      public Vector3[] points;
    }

    [Header("Weapons")]
    public WeaponSlots[] weaponSlots;

    [Header("Animations")]
    public CurveSet rollHitCameraShake;

    public override void AnimationEventHandler(int eventId, IEventData data)
    {
      switch ((Command)eventId)
      {
        case Command.SpecialAttack:
        case Command.Die:
        case Command.MegaDamage:
        case Command.Upgrade:

          // An event whose data is a BoolEventData set to false goes straight to the base handler,
          // with no pose reset.
          if (data is BoolEventData && !((BoolEventData)data).value)
          {
            base.AnimationEventHandler(eventId, data);
            break;
          }
          // True data resets the pose first. For data that is not a BoolEventData, or is null, the
          // cast or the .value access throws. The catch then starts the same reset, so those
          // events are reset too.
          try
          {
            if (((BoolEventData)data).value)
              StartCoroutine(_ResetPoseThenHandleEvent(eventId, data));
          }
          catch
          {
            StartCoroutine(_ResetPoseThenHandleEvent(eventId, data));
          }
          break;

        default:
          base.AnimationEventHandler(eventId, data);
          break;
      }
    }

    /// <summary>
    /// Notifies the dice weapon, waits for the whole reset, then passes the event to the base
    /// handler. This path calls the routine directly and skips the _resettingPose check in
    /// ResetPose.
    /// </summary>
    protected IEnumerator _ResetPoseThenHandleEvent(int eventId, IEventData data)
    {
      ((BossWeapon_Dice)this.Avatar.Weapon).OnPoseReset();

      yield return StartCoroutine(_ResetPoseRoutine(null));

      base.AnimationEventHandler(eventId, data);
    }

    public void ResetPose(Action OnPoseReset = null)
    {
      // A second call while a reset is running logs an error and drops its callback.
      if (_resettingPose)
      {
        Debug.LogError("Reset Pose behaviour is already playing!");
        return;
      }

      StartCoroutine(_ResetPoseRoutine(OnPoseReset));
    }

    protected IEnumerator _ResetPoseRoutine(Action OnPoseReset)
    {
      // A missing root bone exits before the flag is set, so later resets are not blocked.
      if (rootBone == null)
      {
        Debug.LogError("Dice Geometry's root bone is NULL! Cannot reset pose!");
        yield break;
      }

      _resettingPose = true;

      Quaternion initialRotation = rootBone.localRotation;
      Quaternion targetRotation = Quaternion.identity;

      float time = 0;
      float lerpTime = resetPoseDuration;

      // The rotation curve sets how far the root has turned toward identity. The jump curve's
      // value at t becomes the root's local height directly. At resetPoseDuration 0 the loop is
      // skipped.
      while (time < lerpTime)
      {
        float t = time / lerpTime;
        rootBone.localRotation = Quaternion.Lerp(initialRotation, targetRotation, resetPoseRotationCurve.Evaluate(t));
        rootBone.localPosition = Vector3.up * resetPoseJumpCurve.Evaluate(t);

        time += Time.deltaTime;
        yield return null;
      }

      rootBone.localRotation = targetRotation;
      rootBone.localPosition = Vector3.zero;

      // One more frame passes with the flag still set; then the flag clears and the callback runs.
      yield return null;
      _resettingPose = false;

      if (OnPoseReset != null)
        OnPoseReset();
    }

    protected override void Update()
    {
      base.Update();

      float y = rootBone.localPosition.y;

      // With the defaults, rising above 0.5 arms the slam and the next frame below 0.1 fires it.
      // Small bobs between the two heights do nothing.
      if (y < slamHeight && _resetSlam)
      {
        if (rollHitCameraShake != null && GameCamera.instance)
        {
          GameCamera.instance.Shake(rollHitCameraShake.GetCurve((int)CurveSet.BuiltInPresets.Generic));
        }
        _animatorEvents.AnimatorEvent(meleeGroundHit);
        _resetSlam = false;
      }
      if (y > slamResetHeight)
      {
        _resetSlam = true;
      }
    }

    public Vector3[] GetUppermostWeaponSlots()
    {
      Vector3[] points = null;
      // This value starts below any real height, so the first slot always wins the first check. On
      // a tie, the earlier slot is kept.
      float maxPointerY = float.MinValue;

      foreach (WeaponSlots set in weaponSlots)
      {
        if (set.facePointer.position.y > maxPointerY)
        {
          maxPointerY = set.facePointer.position.y;

          // Copying the offsets keeps the world-space conversion below from overwriting the
          // serialized local values.
          points = new Vector3[set.points.Length];
          Array.Copy(set.points, points, set.points.Length);
        }
      }

      for (int i = 0; i < points.Length; i++)
      {
        points[i] = rootBone.position + rootBone.rotation * points[i];
      }

      return points;
    }

    public List<WeaponSlots> GetSideWeaponSlots()
    {
      WeaponSlots bottomSlot = null;
      WeaponSlots uppermostSlot = null;

      // Both the highest and the lowest face are found in one pass. With a single slot they are
      // the same slot, and the result is empty.
      float maxPointerY = float.MinValue;
      float minPointerY = float.MaxValue;

      foreach (WeaponSlots set in weaponSlots)
      {
        if (set.facePointer.position.y > maxPointerY)
        {
          maxPointerY = set.facePointer.position.y;
          uppermostSlot = set;
        }

        if (set.facePointer.position.y < minPointerY)
        {
          minPointerY = set.facePointer.position.y;
          bottomSlot = set;
        }
      }

      List<WeaponSlots> sideWeapons = new List<WeaponSlots>();
      foreach (WeaponSlots set in weaponSlots)
      {
        // Slots are matched by facePointer. Each remaining slot is returned as a new WeaponSlots
        // with world-space points, so the originals are not changed.
        if (set.facePointer != uppermostSlot.facePointer && set.facePointer != bottomSlot.facePointer)
        {
          WeaponSlots worldSet = new WeaponSlots();
          worldSet.facePointer = set.facePointer;
          worldSet.points = new Vector3[set.points.Length];

          for (int i = 0; i < worldSet.points.Length; i++)
          {
            worldSet.points[i] = rootBone.position + rootBone.rotation * set.points[i];
          }

          sideWeapons.Add(worldSet);
        }
      }

      return sideWeapons;
    }

    /// <summary>
    /// Draws in the editor when selected: a yellow line along each face pointer's forward, a sphere
    /// at each slot point, and a faint green line from each point to its pointer.
    /// </summary>
    void OnDrawGizmosSelected()
    {
      foreach (WeaponSlots set in weaponSlots)
      {
        if (set.facePointer)
        {
          Gizmos.color = Color.yellow;
          Gizmos.DrawLine(set.facePointer.position, set.facePointer.position + set.facePointer.forward);
        }

        foreach (Vector3 point in set.points)
        {
          if (rootBone)
          {
            Vector3 worldPoint = rootBone.position + rootBone.rotation * point;

            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(worldPoint, 0.6f);

            if (set.facePointer)
            {
              Gizmos.color = Color.green.WithA(0.2f);
              Gizmos.DrawLine(worldPoint, set.facePointer.position);
            }
            Gizmos.color = Color.white;
          }
        }
      }
    }
  }
}
