// Stand-in for Unity's UnityEngine.MeshFilter: holds the mesh a MeshRenderer shows; mesh hands out this filter's own copy.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }

        /// <summary>The mesh, copied for this filter on first use (as Unity instantiates it).</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) return null;
                if (!ReferenceEquals(_mesh._instanceOf, this)) _mesh = _mesh.CopyFor(this);
                return _mesh;
            }
            set => _mesh = value;
        }
    }
}
