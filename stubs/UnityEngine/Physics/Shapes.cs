// Part of the Unity stand-in (not Unity API): the geometry of the collider shapes that Physics queries use.
using System;

namespace UnityEngine
{
    internal static class Shapes
    {
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        // ---- Closest points (the point itself when inside) ----

        internal static Vector3 ClosestOnSphere(Vector3 p, Vector3 c, float r)
        {
            Vector3 d = p - c;
            float len = d.magnitude;
            return len <= r ? p : c + d * (r / len);
        }

        internal static Vector3 ClosestOnBox(Vector3 p, Vector3 c, Quaternion rot, Vector3 half)
        {
            Vector3 local = Quaternion.Inverse(rot) * (p - c);
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return c + rot * local;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        internal static Vector3 ClosestOnCapsule(Vector3 p, Vector3 a, Vector3 b, float r) => ClosestOnSphere(p, ClosestOnSegment(p, a, b), r);

        // ---- World shapes and bounds ----

        /// <summary>The segment and radius of a capsule given in a transform's space along axis 0 (x), 1 (y) or 2 (z).</summary>
        internal static void Capsule(Transform t, Vector3 center, float radius, float height, int axis, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 scale = Abs(t.lossyScale);
            Vector3 localAxis = axis == 0 ? Vector3.right : axis == 2 ? Vector3.forward : Vector3.up;
            float axisScale = axis == 0 ? scale.x : axis == 2 ? scale.z : scale.y;
            float sideScale = axis == 0 ? Math.Max(scale.y, scale.z) : axis == 2 ? Math.Max(scale.x, scale.y) : Math.Max(scale.x, scale.z);
            r = radius * sideScale;
            float half = Math.Max(height * axisScale * 0.5f - r, 0f);
            Vector3 c = t.TransformPoint(center);
            Vector3 dir = t.rotation * localAxis;
            a = c + dir * half;
            b = c - dir * half;
        }

        internal static Bounds BoxBounds(Vector3 c, Quaternion rot, Vector3 half)
        {
            Vector3 x = Abs(rot * new Vector3(half.x, 0f, 0f)), y = Abs(rot * new Vector3(0f, half.y, 0f)), z = Abs(rot * new Vector3(0f, 0f, half.z));
            return new Bounds(c, (x + y + z) * 2f);
        }

        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
        {
            var bounds = new Bounds(a, Vector3.one * (2f * r));
            bounds.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
            return bounds;
        }

        // ---- Rays (unit direction; the first entry at t >= 0, none when the origin is inside) ----

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = oc.sqrMagnitude - r * r;
            if (cc <= 0f) return false;
            float h = b * b - cc;
            if (h < 0f) return false;
            t = -b - (float)Math.Sqrt(h);
            if (t < 0f) return false;
            normal = r > 0f ? ((o + d * t) - c) / r : -d;
            return true;
        }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Quaternion rot, Vector3 half, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = inv * (o - c), ld = inv * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = lo[i], di = ld[i], hi = half[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            Vector3 n = Vector3.zero;
            n[axis] = ld[axis] > 0f ? -1f : 1f;
            normal = rot * n;
            return true;
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if ((ClosestOnSegment(o, a, b) - o).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            // The body: points whose distance to the axis line is r, between the ends.
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float qa = baba - bard * bard;
                float qb = baba * Vector3.Dot(d, oa) - baoa * bard;
                float qc = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float tb = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + tb * bard;
                    if (tb >= 0f && y > 0f && y < baba) best = tb;
                }
            }
            // The ends.
            if (RaySphere(o, d, a, r, out float ta, out _) && ta < best) best = ta;
            if (RaySphere(o, d, b, r, out float tc, out _) && tc < best) best = tc;
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 p = o + d * t;
            normal = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        /// <summary>Least distance from the segment p0-p1 to the collider (its distance along the segment is convex).</summary>
        internal static float SegmentDistance(Collider c, Vector3 p0, Vector3 p1)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (c.DistanceTo(Vector3.Lerp(p0, p1, m1)) <= c.DistanceTo(Vector3.Lerp(p0, p1, m2))) hi = m2;
                else lo = m1;
            }
            return c.DistanceTo(Vector3.Lerp(p0, p1, (lo + hi) * 0.5f));
        }
    }
}
