// Stand-in for Unity's UnityEngine.AI.NavMesh: the whole world counts as walkable (every point is on the mesh, no edge blocks a line).
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Nothing blocks the line: false, and the hit is the target.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit
            {
                position = targetPosition,
                distance = Vector3.Distance(sourcePosition, targetPosition),
                mask = areaMask,
                hit = false
            };
            return false;
        }

        /// <summary>The point itself is on the mesh.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }

        /// <summary>A straight path from source to target.</summary>
        internal static void StraightPath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshPath path)
        {
            path._corners = new[] { sourcePosition, targetPosition };
            path._status = NavMeshPathStatus.PathComplete;
        }
    }
}
