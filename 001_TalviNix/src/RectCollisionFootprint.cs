/*
 * Rectangle footprint with a size and local center, though its distance query reads neither these
 * fields nor the point.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// 长方形质心碰撞足迹
    /// </summary>
    public class RectCollisionFootprint : CollisionFootprint
    {

        public float width;
        public float height;
        /// <summary>
        /// 中心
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
            // Every query reports the point as outside at float.MaxValue, whatever its position.
            inside = false;
            return float.MaxValue;
        }
    }
}
