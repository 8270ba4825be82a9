// Stand-in for Unity's UnityEngine.CapsuleCollider: a capsule (center, radius, height, axis) in the transform's space.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// center, height and direction are read-only here (zero, 2 and 1); Unity's CapsuleCollider
        /// lets each be set.
        /// </summary>
        public Vector3 center { get; }
        public float radius { get; set; } = 0.5f;
        public float height { get; } = 2f;
        /// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
        public int direction { get; } = 1;

        internal override Vector3 Closest(Vector3 p)
        {
            Shapes.Capsule(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
            return Shapes.ClosestOnCapsule(p, a, b, r);
        }
        internal override Bounds WorldBounds()
        {
            Shapes.Capsule(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
            return Shapes.CapsuleBounds(a, b, r);
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
        {
            Shapes.Capsule(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
            return Shapes.RayCapsule(origin, dir, a, b, r + inflate, out t, out normal);
        }
    }
}
