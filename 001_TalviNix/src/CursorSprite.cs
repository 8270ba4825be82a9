using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
  /// <summary>
  /// Fades child sprites in and out by alpha and places the cursor at an aim target, optionally
  /// turned to face away from its owner.
  /// </summary>
  public class CursorSprite : MonoBehaviour
  {
    public bool directional;
    public float offset;
    
    /// <summary>
    /// Keyed by renderer, holding each one's alpha from Awake so Show can restore it after Hide
    /// cleared the alpha.
    /// </summary>
    Dictionary<SpriteRenderer, float> _renderers;
    Transform _transform;
    Vector3 _delta;

    void Awake()
    {
      _renderers = new Dictionary<SpriteRenderer, float>();
      foreach (var r in GetComponentsInChildren<SpriteRenderer>())
      {
        _renderers.Add(r, r.color.a);
      }

      _transform = transform;
    }

    void OnDestroy()
    {
    }

    public void Show()
    {
      foreach (var item in _renderers)
      {
        // Restores only alpha; the current RGB is kept.
        item.Key.color = item.Key.color.WithA(item.Value);
      }
    }

    public void Hide()
    {
      foreach (var item in _renderers)
      {
        // Only alpha is zeroed; RGB is kept so Show restores the original colour.
        item.Key.color = item.Key.color.WithA(0f);
      }
    }

    public void SetPosition(Vector3 ownerPosition, Vector3 target)
    {
      _transform.position = target;
      if (directional)
      {
        // Rotation points from owner to target; if both are equal the delta is zero and
        // LookRotation gets no direction.
        VectorMath.V3Sub(target, ownerPosition, out _delta);
        _transform.rotation = Quaternion.LookRotation(_delta);
      }
    }

    void _OnGameStateChanged(MatchManager.State state)
    {
      if (state == MatchManager.State.PLAY) Show();
    }
  }
}
