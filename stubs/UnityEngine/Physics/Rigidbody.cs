// Stand-in for Unity's UnityEngine.Rigidbody: keeps its settings; a non-kinematic body moves by its velocity and turns by its angular velocity each fixed step (no gravity, no contacts; unit mass).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 _velocity;

        public Vector3 velocity { get => _velocity; set => _velocity = value; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// Stored but never applied here, unlike Unity, where drag slows the body each step.
        /// </summary>
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public Vector3 position { get => transform.position; }
        public Quaternion rotation { get => transform.rotation; }

        /// <summary>
        /// Both move the transform at once; Unity applies MovePosition and MoveRotation during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        /// <summary>
        /// Velocity changes at once; in Unity the force takes effect in the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: _velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: _velocity += force; break;
                case ForceMode.VelocityChange: _velocity += force; break;
            }
        }

        internal override void NativeFixedUpdate()
        {
            if (isKinematic) return;
            Vector3 step = _velocity * Time.fixedDeltaTime;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) step.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) step.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) step.z = 0f;
            if (step != Vector3.zero) transform.position += step;
            // The turn: radians a second about the world axes, at most maxAngularVelocity, none about a frozen axis.
            Vector3 turn = Vector3.ClampMagnitude(angularVelocity, maxAngularVelocity);
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) turn.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) turn.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) turn.z = 0f;
            if (turn != Vector3.zero)
                transform.rotation = Quaternion.AngleAxis(turn.magnitude * Time.fixedDeltaTime * Mathf.Rad2Deg, turn.normalized) * transform.rotation;
        }
    }
}
