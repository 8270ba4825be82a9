// Stand-in for Unity's UnityEngine.Collider: a shape that Physics queries test against and triggers meet (see Triggers); no contacts are simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null && _awoken) Engine.Refresh(this);
            }
        }

        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds => WorldBounds();

        /// <summary>The point of the shape nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => Closest(position);

        internal override bool IsEnabledForEngine => _enabled;
        internal override void NativeOnEnable() => Physics.Add(this);
        internal override void NativeOnDisable() => Physics.Remove(this);
        internal override void NativeOnDestroy() => Physics.Remove(this);

        internal Rigidbody AttachedBody() => _gameObject != null ? _gameObject.GetComponentInParent<Rigidbody>(true) : null;

        // The shape, in world space. The base collider is a point at its transform.
        internal virtual Vector3 Closest(Vector3 p) => transform.position;
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        /// <summary>First entry of the ray (unit dir) into the shape grown by inflate; false when it starts inside or misses.</summary>
        internal virtual bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
            => Shapes.RaySphere(origin, dir, transform.position, inflate, out t, out normal);

        internal float DistanceTo(Vector3 p) => (Closest(p) - p).magnitude;
    }
}
