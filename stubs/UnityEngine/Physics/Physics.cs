// Stand-in for Unity's UnityEngine.Physics: ray, line, sphere casts and overlaps tested against the live colliders' shapes;
// each fixed step, OnTriggerEnter/OnTriggerExit for the trigger colliders that begin or stop overlapping another collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly List<Collider> _colliders = new List<Collider>();

        static Physics()
        {
            Engine.Resetting += () => { _colliders.Clear(); _touching.Clear(); };
        }

        internal static void Add(Collider c)
        {
            if (!_colliders.Contains(c)) _colliders.Add(c);
        }

        internal static void Remove(Collider c) => _colliders.Remove(c);

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            // UseGlobal follows Unity's default setting: queries see triggers.
            bool hitTriggers = triggers != QueryTriggerInteraction.Ignore;
            foreach (Collider c in _colliders.ToArray())
            {
                if (c._destroyed || !c._live || c._gameObject == null) continue;
                if ((layerMask & (1 << c._gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                yield return c;
            }
        }

        // ---- Casts ----

        private static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                if (!c.Cast(origin, dir, radius, out float t, out Vector3 normal) || t > maxDistance) continue;
                Vector3 point = origin + dir * t;
                if (radius > 0f) point -= normal * radius;
                hits.Add(new RaycastHit { m_Point = point, m_Normal = normal, m_Distance = t, m_Collider = c });
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        private static bool CastFirst(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers, out RaycastHit hitInfo)
        {
            List<RaycastHit> hits = CastAll(origin, direction, radius, maxDistance, layerMask, triggers);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out _);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---- Overlaps ----

        private static List<Collider> OverlapCapsuleAll(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction triggers)
        {
            var found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, triggers))
                if (Shapes.SegmentDistance(c, point0, point1) <= radius) found.Add(c);
            return found;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCapsuleAll(position, position, radius, layerMask, queryTriggerInteraction).Count > 0;

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapCapsuleAll(position, position, radius, layerMask, queryTriggerInteraction), results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapCapsuleAll(point0, point1, radius, layerMask, queryTriggerInteraction), results);

        // ---- Trigger messages ----

        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// After each fixed step, as Unity does: a pair of enabled colliders of active objects, one of them a trigger and
        /// one of them on a rigidbody (not the same body), that begins to overlap sends OnTriggerEnter(the other collider)
        /// to both colliders' objects; one that stops overlapping (or whose collider goes) sends OnTriggerExit.
        /// </summary>
        internal static void SendTriggerMessages()
        {
            var live = new List<Collider>();
            foreach (Collider c in _colliders.ToArray())
                if (!c._destroyed && c._live && c._enabled && c._gameObject != null && c._gameObject.activeInHierarchy) live.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody ra = a.AttachedBody(), rb = b.AttachedBody();
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            }
            foreach (var pair in now)
                if (!_touching.Contains(pair)) _Send("OnTriggerEnter", pair);
            foreach (var pair in _touching)
                if (!now.Contains(pair)) _Send("OnTriggerExit", pair);
            _touching = now;
        }

        private static void _Send(string message, (Collider a, Collider b) pair)
        {
            if (pair.a != null && pair.a._gameObject != null) pair.a._gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
            if (pair.b != null && pair.b._gameObject != null) pair.b._gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Whether two convex shapes touch: alternate projections between them meet.</summary>
        private static bool Overlap(Collider a, Collider b)
        {
            if (!a.WorldBounds().Intersects(b.WorldBounds())) return false;
            Vector3 p = a.WorldBounds().center;
            for (int i = 0; i < 16; i++)
            {
                Vector3 q = b.Closest(p);
                Vector3 next = a.Closest(q);
                if ((next - q).sqrMagnitude < 1e-6f) return true;
                if ((next - p).sqrMagnitude < 1e-8f) break;
                p = next;
            }
            return false;
        }
    }
}
