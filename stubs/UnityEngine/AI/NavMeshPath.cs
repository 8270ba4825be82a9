// Stand-in for Unity's UnityEngine.AI.NavMeshPath (and NavMeshPathStatus): the corners of a path and whether it reaches its end.
namespace UnityEngine.AI
{
    public sealed class NavMeshPath
    {
        internal Vector3[] _corners = new Vector3[0];
        internal NavMeshPathStatus _status = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => (Vector3[])_corners.Clone();
        public NavMeshPathStatus status => _status;
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }
}
