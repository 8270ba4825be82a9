// Stand-in for Unity's UnityEngine.Mesh: the vertex data it is given, and combining meshes (no GPU upload).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];

        /// <summary>The filter that made this mesh as its own copy (MeshFilter.mesh), if any.</summary>
        internal MeshFilter _instanceOf;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            // A shorter array is accepted here even if the current triangles index past its end,
            // which leaves them pointing at missing vertices; Unity instead logs an error and
            // keeps the old vertices.
            set => _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        /// <summary>Indices must come in threes and name existing vertices; otherwise an error is logged and nothing changes.</summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in t)
                {
                    if (i < 0 || i >= _vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                _triangles = (int[])t.Clone();
            }
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
        }

        /// <summary>Only a hint for the GPU.</summary>
        public void MarkDynamic() { }

        /// <summary>Joins the given meshes (their vertices moved by each instance's matrix) into this one.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = vertices.Count;
                foreach (Vector3 v in m._vertices) vertices.Add(ci.transform.MultiplyPoint3x4(v));
                for (int i = 0; i < m._vertices.Length; i++) uv.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
                foreach (int t in m._triangles) triangles.Add(t + offset);
            }
            if (indexFormat == IndexFormat.UInt16 && vertices.Count > 65535)
                throw new ArgumentException("Mesh.CombineMeshes: more than 65535 vertices need IndexFormat.UInt32.");
            _vertices = vertices.ToArray();
            _uv = uv.ToArray();
            _triangles = triangles.ToArray();
        }

        internal Mesh CopyFor(MeshFilter owner)
            => new Mesh
            {
                name = name + " Instance",
                _vertices = (Vector3[])_vertices.Clone(),
                _uv = (Vector2[])_uv.Clone(),
                _triangles = (int[])_triangles.Clone(),
                indexFormat = indexFormat,
                _instanceOf = owner
            };
    }
}
