/*
 * Moves and turns the target toward the end transform along an animation curve over roughly one
 * second of unscaled time. Run starts a coroutine that records the start pose and then blends
 * position and rotation each frame. _isLerping prevents overlapping moves, and Stop cancels the
 * coroutine and clears that flag.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class TransformLerpAction : Action
    {
        public Transform end;
        public AnimationCurve interpolationCurve;

        private Transform _transform;
        private bool _isLerping;
        private Vector3 _startPosition;
        private Quaternion _startRotation;

        private void Awake()
        {
            if (target != null)
            {
                _transform = target.transform;
            }
            else
            {
                _transform = transform;
            }

            if (_transform == null)
            {
                Debug.LogError("TransformLerpAction cannot find the transform component!");
            }
        }

        public override void Run()
        {
            // A Run during an active move is ignored.
            if (_isLerping)
                return;

            StartCoroutine(_Lerp());
        }

        public override void Stop()
        {
            _isLerping = false;

            StopAllCoroutines();
        }

        private IEnumerator _Lerp()
        {
            _isLerping = true;

            float t0 = Time.unscaledTime;
            float t = 0f;

            // The start pose is recorded in world space on each run, so a later run starts from
            // wherever the object is now.
            _startPosition = _transform.position;
            _startRotation = _transform.rotation;

            // The loop runs until the first frame after more than one second has passed.
            do
            {
                t = Time.unscaledTime - t0;

                // Lerp and Slerp clamp p to the range 0 to 1. For example, at t = 0.25 a linear
                // curve puts the object a quarter of the way to end.
                float p = interpolationCurve.Evaluate(t);

                // end is read every frame, so a moving end transform is followed.
                _transform.position = Vector3.Lerp(_startPosition, end.position, p);
                _transform.rotation = Quaternion.Slerp(_startRotation, end.rotation, p);
                yield return null;
            } while (t <= 1f);

            _isLerping = false;
        }
    }
}
