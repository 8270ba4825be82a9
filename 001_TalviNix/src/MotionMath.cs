using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Launch solutions for projectiles under their own gravity.
    /// </summary>
    public static class MotionMath
    {
        /// <summary>
        /// Finds the launch that travels the ground distance to target at lateralSpeed and tops
        /// out at the world height maxHeight: fireVelocity is the launch velocity and gravity the
        /// downward acceleration that makes the arc land on target. maxHeight is raised to the
        /// higher end when it lies below it. Returns false, with a zero velocity, when there is no
        /// ground distance or no speed.
        /// </summary>
        public static bool GetBallisticArc(Vector3 origin, float lateralSpeed, Vector3 target, float maxHeight, out Vector3 fireVelocity, out float gravity)
        {
            Vector3 lateral = new Vector3(target.x - origin.x, 0f, target.z - origin.z);
            float lateralDistance = lateral.magnitude;
            if (lateralDistance < Mathf.Epsilon || lateralSpeed <= 0f)
            {
                fireVelocity = Vector3.zero;
                gravity = 0f;
                return false;
            }

            float time = lateralDistance / lateralSpeed;
            float a = origin.y;
            float c = target.y;
            float b = Mathf.Max(maxHeight, Mathf.Max(a, c) + 0.01f);

            // y(t) = a + vy t - g t^2 / 2 with its top at b (vy^2 = 2 g (b - a)) and y(time) = c;
            // the larger root puts the top before the landing.
            float rise = b - a;
            float vy = 2f * rise / time * (1f + Mathf.Sqrt(Mathf.Max(0f, 1f - (c - a) / rise)));
            gravity = vy * vy / (2f * rise);

            fireVelocity = lateral / lateralDistance * lateralSpeed;
            fireVelocity.y = vy;
            return true;
        }

        /// <summary>
        /// Where to aim a shot of projectileSpeed from shooterPosition so that it meets a target
        /// at targetPosition moving at targetVelocity; false when the shot cannot catch it.
        /// </summary>
        public static bool GetLeadShootPosition(Vector3 targetPosition, Vector3 shooterPosition, Vector3 targetVelocity, float projectileSpeed, out Vector3 aimPosition)
        {
            Vector3 delta = targetPosition - shooterPosition;

            // |delta + v t| = s t  ->  (v.v - s^2) t^2 + 2 (delta.v) t + delta.delta = 0
            float a = Vector3.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
            float b = 2f * Vector3.Dot(delta, targetVelocity);
            float c = Vector3.Dot(delta, delta);

            float time = -1f;
            if (Mathf.Abs(a) < 0.0001f)
            {
                if (Mathf.Abs(b) > 0.0001f)
                {
                    time = -c / b;
                }
            }
            else
            {
                float discriminant = b * b - 4f * a * c;
                if (discriminant >= 0f)
                {
                    float root = Mathf.Sqrt(discriminant);
                    float t1 = (-b - root) / (2f * a);
                    float t2 = (-b + root) / (2f * a);
                    time = Mathf.Min(t1, t2);
                    if (time < 0f)
                    {
                        time = Mathf.Max(t1, t2);
                    }
                }
            }

            if (time < 0f)
            {
                aimPosition = targetPosition;
                return false;
            }

            aimPosition = targetPosition + targetVelocity * time;
            return true;
        }
    }
}
