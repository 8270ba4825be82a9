// Stand-in for Unity's UnityEngine.SphereCollider: a sphere (center, radius) in the transform's space.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        /// <summary>
        /// Read-only and always zero here; Unity's SphereCollider lets center be set.
        /// </summary>
        public Vector3 center { get; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);
        private float WorldRadius => radius * Shapes.MaxAbs(transform.lossyScale);

        internal override Vector3 Closest(Vector3 p) => Shapes.ClosestOnSphere(p, WorldCenter, WorldRadius);
        internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));
        internal override bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
            => Shapes.RaySphere(origin, dir, WorldCenter, WorldRadius + inflate, out t, out normal);
    }
}
