using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Basic waypoint for ai entities,
    /// can be disabled or given more priority
    /// </summary>
    public class AIWaypoint : MonoBehaviour
    {
        /// <summary>
        /// Waypoints start disabled until switched on.
        /// </summary>
        public bool active = false;
        public float score;
        public float rangeScore;
        /// <summary>
        /// Uses the transform cached in Awake, so reading or setting it before Awake throws.
        /// </summary>
        public Vector3 Position {
            get { return _transform.position; }
            set { _transform.position = value; }
        }
        private Transform _transform;

        private void Awake()
        {
            _transform = transform;
        }
    }
}
