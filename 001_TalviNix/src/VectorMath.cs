using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Vector3 arithmetic written out by component for hot paths; the out overloads fill a caller's
    /// variable instead of returning a new vector.
    /// </summary>
    public static class VectorMath
    {
        public static void V3Add(Vector3 a, Vector3 b, out Vector3 result)
        {
            result.x = a.x + b.x;
            result.y = a.y + b.y;
            result.z = a.z + b.z;
        }

        /// <summary>
        /// result = a + b * scale.
        /// </summary>
        public static void V3AddScaled(Vector3 a, Vector3 b, float scale, out Vector3 result)
        {
            result.x = a.x + b.x * scale;
            result.y = a.y + b.y * scale;
            result.z = a.z + b.z * scale;
        }

        /// <summary>
        /// result = a - b.
        /// </summary>
        public static void V3Sub(Vector3 a, Vector3 b, out Vector3 result)
        {
            result.x = a.x - b.x;
            result.y = a.y - b.y;
            result.z = a.z - b.z;
        }

        public static void V3Cross(Vector3 a, Vector3 b, out Vector3 result)
        {
            result.x = a.y * b.z - a.z * b.y;
            result.y = a.z * b.x - a.x * b.z;
            result.z = a.x * b.y - a.y * b.x;
        }

        public static float V3Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static float V3DeltaSqrMagnitude(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            float dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static float V3DeltaMagnitude(Vector3 a, Vector3 b)
        {
            return Mathf.Sqrt(V3DeltaSqrMagnitude(a, b));
        }

        /// <summary>
        /// Squared distance on the ground plane; the heights are ignored.
        /// </summary>
        public static float V3DeltaSqrMagnitudeXZ(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        public static float V3DeltaMagnitudeXZ(Vector3 a, Vector3 b)
        {
            return Mathf.Sqrt(V3DeltaSqrMagnitudeXZ(a, b));
        }

        /// <summary>
        /// Distance from point to the line through origin along direction, both ways along it;
        /// callers that care about points behind the origin test that themselves.
        /// </summary>
        public static float V3DistanceToRay(Vector3 origin, Vector3 direction, Vector3 point)
        {
            Vector3 dir = direction.normalized;
            V3Sub(point, origin, out Vector3 delta);
            V3Cross(dir, delta, out Vector3 cross);
            return cross.magnitude;
        }

        /// <summary>
        /// Distance from point to the ray that starts at the transform and runs along its forward;
        /// a point behind the transform measures to the transform itself.
        /// </summary>
        public static float V3DistanceToForwardRay(Transform transform, Vector3 point)
        {
            Vector3 origin = transform.position;
            V3Sub(point, origin, out Vector3 delta);
            if (V3Dot(delta, transform.forward) < 0f)
            {
                return delta.magnitude;
            }
            return V3DistanceToRay(origin, transform.forward, point);
        }
    }
}
