/*
 * Pooled effect that draws a rope from a floor point to a moving player or actor while a given
 * modifier effect stays active. PlayFx reads the pivot, the effect id and the entity id from the
 * play data, subscribes to the entity's modifier-removal event, and starts a fade-in and a
 * per-frame rope update. When the effect is removed or both targets are gone, the update loop
 * calls StopFx, which unsubscribes and starts a fade-out. Only a finished fade-out makes the
 * instance available to the pool again.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class RopeFx : MonoBehaviour, IGameFx, IPoolable
    {
        public GameObject ropePrefab;
        /// <summary>
        /// Number of line points, with the pivot at index 0; it must be at least 2, because the
        /// rope divides by one less than it.
        /// </summary>
        public int ropeResolution = 6;
        public Transform anchor;
        public LayerMask floorMask;
        public AudioSource source;
        public AudioClipList clips;
        public bool grounded = true;

        [Header("Anim")]
        public float fadeTime = 0.4f;
        public AnimationCurve fadeCurve;

        private bool _available = true;
        private Vector3 _pivot;
        private LineRenderer _ropeLine;
        private Transform _target;
        /// <summary>
        /// For a player the end point is the avatar's rope handle, and for an actor it is its
        /// attack target's ballistic point. With neither set it is the world origin.
        /// </summary>
        private Vector3 TargetPosition
        {
            get
            {
                if (_affectedPlayerEntity != null)
                {
                    _target = _affectedPlayerEntity.AvatarState.avatar.Geometry.ropeHandle;
                    return _target.transform.position;
                }
                if (_affectedActor)
                {
                    return _affectedActor.AttackTarget.GetBallisticPoint();
                }

                return Vector3.zero;
            }
        }

        private Coroutine _ropeRoutine;
        private Coroutine _fadeRoutine;

        private int _modifierEffectId;
        private bool _effectActive;

        /// <summary>
        /// -1 means the prefab's width has not been captured yet. It is read once, on first play,
        /// because from then on the line's width is driven from 0.
        /// </summary>
        private float _maxWidth = -1f;

        private PlayerEntity _affectedPlayerEntity;
        private TargetableActor _affectedActor;

        public float AliveTimeOverride => -1f;

        public bool IsAvailable()
        {
            return _available;
        }

        bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData)
        {
            if (source && clips)
            {
                clips.Play(ref source, false);
            }

            // The line object is created once per instance and reused across pool cycles.
            if (_ropeLine == null)
            {
                var ropeEffect = Instantiate(ropePrefab, transform);
                _ropeLine = ropeEffect.GetComponent<LineRenderer>();
            }

            // Taken from the pool here; only the end of a fade-out sets this back to true.
            _available = false;

            // data[0] holds the rope's ground position, and data[1] carries the modifier effect id
            // in x and the entity id in y, both stored as floats.
            _pivot = fxData.data[0];
            // Casts down from one unit above the given point, so the pivot lands on the floor; if
            // nothing on floorMask is hit, the raw point is kept.
            if (Physics.Raycast(new Ray(_pivot + Vector3.up, Vector3.down), out var hit, float.MaxValue, floorMask))
            {
                _pivot = hit.point;
            }

            _modifierEffectId = (int) fxData.data[1].x;
            _effectActive = true;

            // The id is tried as a player first and looked up as a TargetableActor only when no
            // player matches.
            _affectedPlayerEntity = PlayerEntity.GetPlayerEntity(new EntityId((uint) fxData.data[1].y));
            if (_affectedPlayerEntity == null)
            {
                _affectedActor = Entity.FindEntityObject<TargetableActor>(new EntityId((uint) fxData.data[1].y));
                if (_affectedActor == null)
                {
                    return false;
                }

                // Listening for removal lets the rope end when the specific modifier it represents
                // goes away.
                _affectedActor.ModifierStack.OnRemoveModifierEffect += _OnEffectRemoved;
            }
            else
            {
                // Cleared so that a reused instance tracks only the player.
                _affectedActor = null;
                _affectedPlayerEntity.AvatarState.ModifierStack.OnRemoveModifierEffect += _OnEffectRemoved;
            }

            transform.position = _pivot;

            _ropeLine.positionCount = ropeResolution;
            _ropeLine.SetPosition(0, _pivot);

            if (_maxWidth == -1f)
            {
                _maxWidth = _ropeLine.widthMultiplier;
            }

            // Width and anchor scale start at zero and grow in FadeRope.
            _ropeLine.widthMultiplier = 0;
            
            anchor.localScale = Vector3.zero;

            // Fade or rope routines left from an earlier use are stopped, so two routines never
            // drive the same line.
            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
            }

            _fadeRoutine = StartCoroutine(FadeRope(true));

            if (_ropeRoutine != null)
            {
                StopCoroutine(_ropeRoutine);
            }

            _ropeRoutine = StartCoroutine(RopeRoutine());

            return true;
        }

        public bool StopFx(GameFxManager.StopFxData fxData)
        {
            if (_affectedPlayerEntity)
            {
                _affectedPlayerEntity.AvatarState.ModifierStack.OnRemoveModifierEffect -= _OnEffectRemoved;
            }

            if (_affectedActor)
            {
                _affectedActor.ModifierStack.OnRemoveModifierEffect -= _OnEffectRemoved;
            }

            if (_ropeRoutine != null)
            {
                StopCoroutine(_ropeRoutine);
            }

            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
            }

            _fadeRoutine = StartCoroutine(FadeRope(false));

            _target = null;

            return true;
        }

        bool IGameFx.Command(GameFxManager.CommandFxData id)
        {
            return true;
        }

        private void _OnEffectRemoved(int effectId)
        {
            if (effectId == _modifierEffectId)
            {
                _effectActive = false;
            }
        }

        private IEnumerator RopeRoutine()
        {
            // Loops until the tracked modifier is removed or both targets are gone; destroyed
            // Unity objects test false here.
            while (_effectActive && (_affectedActor || _affectedPlayerEntity))
            {
                for (var i = 1; i < ropeResolution; i++)
                {
                    // Point i sits at fraction i/(n-1) of the way to the target: with 6 points,
                    // indices 1 to 5 get 0.2, 0.4, 0.6, 0.8 and 1.0, and index 0 stays on the
                    // pivot.
                    _ropeLine.SetPosition(i, Vector3.Lerp(_pivot, TargetPosition, (float) i / (ropeResolution - 1)));
                }

                yield return null;
            }

            // Ends the effect from inside: it unsubscribes and starts the fade-out.
            StopFx(null);
        }

        private IEnumerator FadeRope(bool fadeIn)
        {
            // A fade-out starts from the current width, so a fade-in cut short shrinks from
            // wherever it had reached.
            var initialWidth = fadeIn ? 0f : _ropeLine.widthMultiplier;
            var targetWidth = fadeIn ? _maxWidth : 0f;

            var initialAnchorScale = anchor.localScale;
            var targetAnchorScale = (fadeIn) ? Vector3.one : Vector3.zero;

            var time = 0f;
            // Elapsed time divided by fadeTime is fed through the curve; the loop exits on the
            // first frame at or past fadeTime, and the exact end values are set afterwards.
            while (time < fadeTime)
            {
                var a = fadeCurve.Evaluate(time / fadeTime);
                _ropeLine.widthMultiplier = Mathf.Lerp(initialWidth, targetWidth, a);
                anchor.localScale = Vector3.Lerp(initialAnchorScale, targetAnchorScale, a);

                time += Time.deltaTime;
                yield return null;
            }

            _ropeLine.widthMultiplier = targetWidth;
            anchor.localScale = targetAnchorScale;

            // Only a completed fade-out returns the instance to the pool and empties the line.
            if (!fadeIn)
            {
                _available = true;
                _ropeLine.positionCount = 0;
            }
        }
    }
}
