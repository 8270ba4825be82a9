/*
 * Moves a trail-rendering object along an arched path between two points, and keeps reporting
 * itself busy until the trail has faded. PlayFx reads the start, end and color from the play data
 * and starts the coroutine. The coroutine sets the shared _playing flag, which IsAvailable and
 * StopFx both check.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
  public class ArchTrailFx : MonoBehaviour, IGameFx, IPoolable
  {
    public TrailRenderer trail;
    public float fxTime;
    public float maxHeight;
    public AnimationCurve heightOverTime;
    protected Coroutine _archRoutine;
    protected bool _playing;

    public float AliveTimeOverride { get { return -1; } }

    void Awake()
    { }

    bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData)
    {
      if (_playing)
        return false;

      // Expects at least three entries: the start point, the end point, and a vector that is
      // turned into the trail color.
      var startPos = fxData.data[0];
      var endPos = fxData.data[1];
      var color = fxData.data[2].ToColor();
      trail.SetColor(color);
      _archRoutine = StartCoroutine(_ArchRoutine(startPos, endPos));

      return true;
    }

    bool IGameFx.StopFx(GameFxManager.StopFxData fxData)
    {
      if (!_playing)
        return false;

      if (_archRoutine != null)
        StopCoroutine(_archRoutine);

      _playing = false;

      return true;
    }

    bool IGameFx.Command(GameFxManager.CommandFxData data)
    {
      return true;
    }

    bool IPoolable.IsAvailable()
    {
      return !_playing;
    }

    IEnumerator _ArchRoutine(Vector3 startPos, Vector3 endPos)
    {
      _playing = true;
      var tr = transform;

      // Clearing and disabling the trail before the first move stops it drawing a streak from
      // wherever the pooled object last was.
      trail.Clear();
      trail.enabled = false;

      float time = 0;
      while (time < fxTime)
      {
        var t = time / fxTime;
        var position = Vector3.Lerp(startPos, endPos, t);
        // Example: with fxTime 2 and time 1, t is 0.5; if the curve gives 1 there and maxHeight is
        // 3, the point sits 3 units above the midpoint.
        var height = heightOverTime.Evaluate(t) * maxHeight;
        position += Vector3.up * height;
        tr.position = position;
        time += Time.deltaTime;

        trail.enabled = true;

        yield return null;
      }
      // Waiting for the trail's lifetime lets the tail fade before the object reports itself
      // available again.
      yield return new WaitForSeconds(trail.time);
      _playing = false;
    }
  }
}
