/*
 * Picks a random spot in a width by length rectangle centred on and aligned with the area's
 * transform, with a random yaw. The spot is clamped to the NavMesh edge when the straight path to
 * it is blocked.
 */
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix {
    public class RectangularSampleArea : LocationSampleArea {
        public float width;
        public float length;

        protected override void _GetPoint(out Vector3 position, out Quaternion rotation) {
            // A zero in either size falls back to the base sampling.
            if (width * length == 0f) {
                base._GetPoint(out position, out rotation);
                return;
            }

            position = _transform.position + _transform.forward * Random.Range(-length / 2, length / 2) + _transform.right * Random.Range(-width / 2, width / 2);
            rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);

            if (NavMesh.Raycast(_transform.position, position, out var hit, NavMesh.AllAreas)) {
                position = hit.position;
            }
        }
    }
}
