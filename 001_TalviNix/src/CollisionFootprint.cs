/*
 * Abstract component that gives a point's distance to a shape and whether the point lies inside
 * it.
 */
using UnityEngine;

namespace TalviNix {
    public abstract class CollisionFootprint : MonoBehaviour {
		public abstract float GetDistance(Vector3 point, out bool inside);
    }
}
