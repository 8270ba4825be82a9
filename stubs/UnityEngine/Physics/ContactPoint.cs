// Stand-in for Unity's UnityEngine.ContactPoint: one point of a collision.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;

        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }
}
