// Stand-in for Unity's UnityEngine.CharacterController: an upright capsule that SimpleMove slides along the ground plane (no gravity, no contacts); for trigger messages it counts as a body (see Triggers).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; }
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        public Vector3 velocity { get; private set; }

        /// <summary>Moves by speed (y ignored) for this frame; true as the character stands on the ground.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            Vector3 move = new Vector3(speed.x, 0f, speed.z);
            transform.position += move * Time.deltaTime;
            velocity = move;
            return true;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.ClosestOnCapsule(p, a, b, r);
        }
        internal override Bounds WorldBounds()
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.CapsuleBounds(a, b, r);
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.RayCapsule(origin, dir, a, b, r + inflate, out t, out normal);
        }
    }
}
