using UnityEngine;

namespace TalviNix {
    /// <summary>
    /// A place to put things: GetPoint gives a position and rotation inside the area. The base
    /// area is the transform itself; subclasses spread the points over a shape.
    /// </summary>
    public class LocationSampleArea : MonoBehaviour {
        protected Transform _transform;

        public void GetPoint(out Vector3 position, out Quaternion rotation) {
            // Read before Awake when the area is asked from another object's Awake.
            if (_transform == null) {
                _transform = transform;
            }
            _GetPoint(out position, out rotation);
        }

        protected virtual void _GetPoint(out Vector3 position, out Quaternion rotation) {
            position = _transform.position;
            rotation = _transform.rotation;
        }
    }
}
