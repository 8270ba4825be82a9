/*
 * Temporarily enlarges a set of bones and shrinks them back. Either the animator events named
 * animEventStart and animEventStop, or the IGameFx PlayFx and StopFx calls, start the matching
 * coroutine. Both coroutines scale the bones relative to the default scales captured in Awake.
 * Starting either one first stops all running coroutines, so the latest request wins. Command is
 * not handled and returns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix;

public class BigFistGeometry : MonoBehaviour, IGameFx
{
    [Header("Parameters")]
    public AnimationCurve enlargementCurve;

    public string animEventStart = "FistEnlargeStart";
    public string animEventStop = "FistEnlargeStop";
    public float revertTime = 0.5f;


    [Header("References")]
    public List<Transform> affectedBones;
    public AnimatorEventReceiver eventReceiver;

    List<Vector3> _defaultScales;

    void Awake()
    {
        // Defaults are captured once, so bones must be in their resting scale at Awake; both
        // growing and reverting are measured against these values.
        _defaultScales = new List<Vector3>();
        for (var i = 0; i < affectedBones.Count; i++)
        {
            _defaultScales.Add(affectedBones[i].localScale);
        }

        if (eventReceiver != null)
        {
            eventReceiver.OnAnimatorEvent += OnAnimEvent;
        }
    }

    void OnAnimEvent(string evName)
    {
        if (evName.Equals(animEventStart))
        {
            PlayFx(null);
        }
        else if (evName.Equals(animEventStop))
        {
            StopFx(null);
        }
    }

    #region IGameFx Implementation

    public bool Command(GameFxManager.CommandFxData data)
    {
        return false;
    }

    public bool PlayFx(GameFxManager.PlayFxData data)
    {
        StopAllCoroutines();
        StartCoroutine(_EnlargementRoutine());
        return true;
    }

    public bool StopFx(GameFxManager.StopFxData data)
    {
        StopAllCoroutines();
        StartCoroutine(_RevertRoutine());
        return true;
    }

    IEnumerator _EnlargementRoutine()
    {
        var t = 0.0f;

        // The run lasts as long as the curve's last key time, but the curve is sampled at t
        // divided by that time. So the curve is read on 0 to 1, whatever its own time range.
        while (t <= enlargementCurve.keys[enlargementCurve.keys.Length -1].time)
        {
            for (var i = 0; i < affectedBones.Count; i++)
            {
                // The yield sits inside the bone loop, so only one bone is updated per frame. With
                // three bones, each bone is rescaled every third frame while t keeps advancing.
                yield return null;
                t += Time.deltaTime;
                affectedBones[i].localScale = _defaultScales[i] * enlargementCurve.Evaluate(t / enlargementCurve.keys[enlargementCurve.keys.Length - 1].time);
            }
        }
        yield return null;
    }

    IEnumerator _RevertRoutine()
    {
        var t = 0.0f;
        // A negative revertTime ends the routine at once and leaves the bones at their current
        // scale.
        if (revertTime < 0.0f) yield break;
        while (t <= revertTime)
        {
            for (var i = 0; i < affectedBones.Count; i++)
            {
                yield return null;
                t += Time.deltaTime;
                // Vector3.Min only lets each axis shrink toward its default. An axis already
                // smaller than its default keeps its current value.
                affectedBones[i].localScale = Vector3.Min(affectedBones[i].localScale, Vector3.Lerp(affectedBones[i].localScale, _defaultScales[i], t/revertTime));
            }
        }

        yield return null;
    }
    #endregion
}
