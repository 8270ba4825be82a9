// Stand-in for Unity's UnityEngine.BoxCollider: a box (center, size) in the transform's space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        /// <summary>
        /// Read-only and always zero here; Unity's BoxCollider lets center be set.
        /// </summary>
        public Vector3 center { get; }
        public Vector3 size { get; set; } = Vector3.one;

        private Vector3 HalfExtents => Shapes.Abs(Vector3.Scale(size * 0.5f, transform.lossyScale));

        internal override Vector3 Closest(Vector3 p)
            => Shapes.ClosestOnBox(p, transform.TransformPoint(center), transform.rotation, HalfExtents);
        internal override Bounds WorldBounds() => Shapes.BoxBounds(transform.TransformPoint(center), transform.rotation, HalfExtents);
        internal override bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
            => Shapes.RayBox(origin, dir, transform.TransformPoint(center), transform.rotation, HalfExtents + Vector3.one * inflate, out t, out normal);
    }
}
