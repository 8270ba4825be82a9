/*
 * Builds a flat fan mesh once at Start, for example to preview a damage area. The fan has a centre
 * vertex plus samples+1 unit-length rim vertices spread over a 45 degree arc around forward in the
 * XZ plane. These are joined into samples triangles that all share the centre.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class DamageAreaTelegraph : MonoBehaviour
    {
        /// <summary>
        /// Number of fan triangles. The mesh gets samples+2 vertices and 3*samples indices.
        /// </summary>
        public int samples;
        public MeshFilter meshFilter;

        Mesh _mesh;

        void Start()
        {
            _mesh = new Mesh();
            _mesh.name = "area_damage_mesh";
            meshFilter.sharedMesh = _mesh;
            _mesh.MarkDynamic();
            _InitMeshData();
        }

        void _InitMeshData()
        {
            float angle = 45.0f;
            float delta = angle / samples;
            var vertices = new List<Vector3>();
            var indices = new List<int>();

            vertices.Add(Vector3.zero);

            // The arc starts at -22.5 degrees. With samples 3, delta is 15, so the rim vertices
            // sit at -22.5, -7.5, 7.5 and 22.5 degrees.
            angle = -angle / 2.0f;
            for (int i = 1; i <= samples + 1; ++i)
            {
                vertices.Add(Quaternion.Euler(0.0f, angle + delta * (i - 1), 0.0f) * Vector3.forward);
                // Each rim vertex after the first closes a triangle with the centre (index 0) and
                // the previous rim vertex.
                if (i > 1)
                {
                    indices.Add(0);
                    indices.Add(i - 1);
                    indices.Add(i);
                }
            }

            _mesh.vertices = vertices.ToArray();
            _mesh.triangles = indices.ToArray();
        }
    }
}
