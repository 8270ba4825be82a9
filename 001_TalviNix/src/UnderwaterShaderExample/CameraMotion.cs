/*
 * Each frame moves the target along a slow sine and cosine path at local depth 5 and turns this
 * camera to face it. Drift scales the sway, at most 0.25 units at drift 1, and target must be
 * assigned.
 */
using UnityEngine;

namespace UnderwaterShaderExample
{
    public class CameraMotion : MonoBehaviour
    {
        public Transform target;
        public float drift = 1.0f;
        private Vector3 _targetPosition;

        void Start()
        {
          _targetPosition = new Vector3(0, 0, 5);
        }
        
        void Update()
        {
            _targetPosition.x = Mathf.Sin(Time.time * 0.15f) * 0.25f * drift;
            _targetPosition.y = Mathf.Cos(Time.time * 0.25f) * 0.25f * drift;

            target.localPosition = _targetPosition;
            
            this.transform.LookAt(target);
        }
    }
}
