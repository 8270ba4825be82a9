/*
 * Animates a pooled tongue effect for the dice boss. PlayFx parents it to the boss root bone,
 * reads a start point, an end point and a weapon index from the fx data, then starts Attack, which
 * stretches a bone chain from start to end over fixed steps with a sideways sine wobble. StopFx
 * halts the attack and runs Retreat, which pulls the tip back to the effect's origin over a time
 * scaled by how far the tongue had stretched. The _attacking, _retreating and _stretchValue fields
 * are shared by both routines and decide when the pool may reuse the object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{

  public class BossDiceTongueFx : MonoBehaviour, IGameFx, IPoolable
  {
    public GameObject geometry;
    public Transform[] baseToTipBones;

    public float wobbleFrequency = 2f;
    public float wobbleAmplitude = 2.5f;
    public float wobbleSpeed = 2f;
    public AnimationCurve wobbleModifier;

    public float AliveTimeOverride { get { return -1; } }

    Coroutine _attackRoutine = null;
    bool _attacking = false;
    Coroutine _retreatRoutine = null;
    bool _retreating = false;
    float _stretchValue = 0;
    BossWeaponParams_Dice _parameters;
    float _wobbleOffset;

    void Awake()
    {
      geometry.SetActive(false);
    }

    bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData)
    {
      if (BossAvatar.instance)
      {
        transform.SetParent(BossAvatar.instance.Geometry.rootBone);
      }

      Vector3 startPos = fxData.data[0];
      Vector3 endPos = fxData.data[1];
      // The third data vector carries the weapon index in its x component. That index selects the
      // dice weapon parameters below.
      int tongueId = (int)fxData.data[2].x;

      _parameters = (BossWeaponParams_Dice)MatchMode.Parameters.bossWeapons[tongueId];
      transform.position = startPos;
      transform.rotation = Quaternion.LookRotation(endPos - startPos, Vector3.up);

      // This integer from 0 to 359 is added inside the wobble's sine, so each play starts the
      // wobble at its own phase.
      _wobbleOffset = UnityEngine.Random.Range(0, 360);

      _attackRoutine = StartCoroutine(Attack(startPos, endPos));
      return true;
    }

    bool IGameFx.StopFx(GameFxManager.StopFxData fxData)
    {
      // The retreat duration comes from the x component of the first stop data vector.
      float retreatTime = fxData.data[0].x;

      if (_attackRoutine != null)
        StopCoroutine(_attackRoutine);

      _attacking = false;

      _retreatRoutine = StartCoroutine(Retreat(retreatTime));
      return true;
    }

    bool IGameFx.Command(GameFxManager.CommandFxData data)
    {
      return true;
    }

    bool IPoolable.IsAvailable()
    {
      // The object is free only when neither routine is running and the tongue is fully retracted.
      // A tongue left stretched after Attack finishes stays unavailable until StopFx pulls it
      // back.
      return !_attacking && !_retreating && _stretchValue <= 0;
    }

    IEnumerator Attack(Vector3 startPos, Vector3 endPos)
    {
      _attacking = true;
      geometry.SetActive(true);

      for (int i = 0; i < baseToTipBones.Length; i++)
      {
        baseToTipBones[i].position = startPos;
      }

      yield return new WaitForFixedUpdate();

      float time = 0f;
      float lerpTime = _parameters.tongueStretchTime;
      while (time < lerpTime)
      {
        float t = time / lerpTime;

        _stretchValue = t;

        Vector3 tip = Vector3.Lerp(startPos, endPos, _parameters.tongueAttackCurve.Evaluate(t));
        for (int i = 1; i < baseToTipBones.Length; i++)
        {
          // iT is the bone's fraction along the chain. With 5 bones, bone 2 gets 2/4 = 0.5. Bone 0
          // is never moved in this loop, so it stays at the start.
          float iT = (float)i / (baseToTipBones.Length - 1);
          baseToTipBones[i].position = Vector3.Lerp(startPos, tip, iT);
          // The wobble offsets only local x, after the world position is set. It scales with
          // _stretchValue and the modifier curve, so it grows as the tongue extends.
          baseToTipBones[i].localPosition = baseToTipBones[i].localPosition.WithX(Mathf.Sin(Time.time * wobbleSpeed + iT * wobbleFrequency + _wobbleOffset) * wobbleAmplitude * _stretchValue * wobbleModifier.Evaluate(iT));
        }

        time += Time.fixedDeltaTime;
        yield return new WaitForFixedUpdate();
      }

      // The final pass snaps the bones onto the straight line from start to end, with no wobble.
      for (int i = 1; i < baseToTipBones.Length; i++)
      {
        baseToTipBones[i].position = Vector3.Lerp(startPos, endPos, (float)i / (baseToTipBones.Length - 1));
      }

      _stretchValue = 1;
      _attacking = false;
    }

    IEnumerator Retreat(float retreatTime)
    {
      _retreating = true;

      Vector3 startPos = baseToTipBones[baseToTipBones.Length - 1].position;
      Vector3 endPos = this.transform.position;

      // Retreat time is scaled by the current stretch, so retreatTime 1 on a tongue half out (0.5)
      // takes 0.5 s. At stretch 0 the loop is skipped and the bones snap straight home.
      float lerpTime = retreatTime * _stretchValue;
      float time = 0f;
      while (time < lerpTime)
      {
        float t = time / lerpTime;
        _stretchValue = 1 - t;

        Vector3 tip = Vector3.Lerp(startPos, endPos, t);

        for (int i = 1; i < baseToTipBones.Length; i++)
        {
          float iT = (float)i / (baseToTipBones.Length - 1);
          // Here the chain is spread from the origin (endPos) to the moving tip, so it shrinks
          // toward the effect's position.
          baseToTipBones[i].position = Vector3.Lerp(endPos, tip, iT);
          baseToTipBones[i].localPosition = baseToTipBones[i].localPosition.WithX(Mathf.Sin(Time.time * wobbleSpeed + iT * wobbleFrequency + _wobbleOffset) * wobbleAmplitude * _stretchValue * wobbleModifier.Evaluate(iT));
        }

        // Unlike Attack, the retreat advances on frame time, not on fixed steps.
        time += Time.deltaTime;
        yield return null;
      }

      for (int i = 1; i < baseToTipBones.Length; i++)
      {
        baseToTipBones[i].position = endPos;
      }

      _stretchValue = 0;
      geometry.SetActive(false);
      _retreating = false;
    }
  }
}
