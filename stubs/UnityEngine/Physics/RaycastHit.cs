// Stand-in for Unity's UnityEngine.RaycastHit: what a ray or a cast met.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Collider collider => m_Collider;

        /// <summary>The transform of the rigidbody the collider belongs to, else the collider's own.</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody body = m_Collider.AttachedBody();
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }
}
