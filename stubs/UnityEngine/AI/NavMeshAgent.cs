// Stand-in for Unity's UnityEngine.AI.NavMeshAgent: walks in a straight line toward its destination each frame at its speed.
namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        private bool _hasPath;
        private Vector3 _velocity;

        public float speed { get; set; } = 3.5f;
        /// <summary>Degrees a second.</summary>
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }

        public bool hasPath => _hasPath;

        public Vector3 velocity { get => _velocity; set => _velocity = value; }

        public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : 0f;

        /// <summary>The velocity the agent would like: toward the destination at its speed, until within the stopping distance.</summary>
        public Vector3 desiredVelocity
        {
            get
            {
                if (!_hasPath || isStopped || remainingDistance <= stoppingDistance) return Vector3.zero;
                return (_destination - transform.position).normalized * speed;
            }
        }

        public Vector3 steeringTarget => _hasPath ? _destination : transform.position;

        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (_hasPath) NavMesh.StraightPath(transform.position, _destination, p);
                return p;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!enabled || _gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            _velocity = Vector3.zero;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            NavMesh.StraightPath(transform.position, targetPosition, path);
            return true;
        }

        /// <summary>Nothing blocks the line: false, and the hit is the target.</summary>
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit) => NavMesh.Raycast(transform.position, targetPosition, out hit, NavMesh.AllAreas);

        internal override void NativeOnDisable() => ResetPath();

        internal override void NativeUpdate()
        {
            if (!_hasPath || isStopped)
            {
                _velocity = Vector3.zero;
                return;
            }
            Vector3 position = transform.position;
            Vector3 toTarget = _destination - position;
            float distance = toTarget.magnitude;
            if (distance <= stoppingDistance || distance < 1e-4f)
            {
                _velocity = Vector3.zero;
                if (distance < 1e-4f) _hasPath = false;
                return;
            }
            Vector3 dir = toTarget / distance;
            float step = Mathf.Min(speed * Time.deltaTime, distance - stoppingDistance);
            transform.position = position + dir * step;
            _velocity = dir * speed;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
        }
    }
}
