/*
 * Measures how far a point lies outside a circle on the horizontal XZ plane, placed at the
 * object's position plus a local offset, and reports whether the point is inside.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// 圆形质心碰撞足迹
    /// </summary>
    public class CircularCollisionFootprint : CollisionFootprint
    {
        /// <summary>
        /// 半径
        /// </summary>
        public float radius;
        /// <summary>
        /// 圆心
        /// </summary>
        public Vector2 center;

        private Transform _transform;

        private void Awake()
        {
            _transform = base.transform;
        }

        Vector3 _centerOffset = Vector3.zero;
        public override float GetDistance(Vector3 point, out bool inside)
        {
            _centerOffset.x = point.x - center.x - _transform.position.x;
            // center.y offsets world z; y stays zero, so height is ignored.
            _centerOffset.z = point.z - center.y - _transform.position.z;


            float dist = _centerOffset.magnitude - radius;
            inside = dist < 0;
            // With radius 1 at origin, (3,0,4) gives 4, outside; (0.5,0,0) gives -0.5, inside,
            // returning 0.
            return Mathf.Max(dist, 0.0f);
        }
    }
}
