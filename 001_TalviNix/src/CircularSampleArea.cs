/*
 * Picks a random spot within a horizontal radius of the area's transform, with a random yaw,
 * pulled back to the NavMesh edge when the straight path to it is blocked.
 */
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix {
    public class CircularSampleArea : LocationSampleArea {
        public float radius;

        protected override void _GetPoint(out Vector3 position, out Quaternion rotation) {
            if (radius == 0f) {
                base._GetPoint(out position, out rotation);
                return;
            }

            position = _transform.position + (Random.insideUnitSphere * radius).WithY(0f);
            // The integer overload of Random.Range yields whole degrees from 0 to 359.
            rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);

            if (NavMesh.Raycast(_transform.position, position, out var hit, NavMesh.AllAreas)) {
                position = hit.position;
            }
        }
    }
}
