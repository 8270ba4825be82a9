using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TalviNix.Procedural
{
    /// <summary>
    /// MeshCombiner combines meshes and divides them into grid cells.
    /// </summary>
    public class MeshCombiner : MonoBehaviour
    {
        /// <summary>
        /// Data of a cell containing meshes to combine.
        /// </summary>
        private class CellData
        {
            public MeshFilter					cellMeshFilter;
            public MeshRenderer					cellMeshRenderer;
            public List<CombineInstance>		combineList;
        }

        public	Material			material;
        /// <summary>
        /// Cells are cellSize squares in world X and Z; Y is ignored, so stacked meshes share a
        /// cell.
        /// </summary>
        public	float				cellSize;
        public	bool				destroySourceMeshes = true;
        public	MotionVectorGenerationMode	motionVectors;

        private Dictionary<string, CellData> _cells;

        /// <summary>
        /// Runs the mesh combining algorithm.
        /// </summary>
        public List<MeshRenderer> Run()
        {
            _cells = new Dictionary<string, CellData>();

            var results     = new List<MeshRenderer>();
            var meshFilters = GetComponentsInChildren<MeshFilter>();

            // For each mesh filter, create the appropriate cell structure
            for (int i = 0; i < meshFilters.Length; i++)
            {
                // Vertices are baked with each filter's world matrix, so they keep their world
                // placement.
                _GetCell(meshFilters[i].transform).combineList.Add(new CombineInstance()
                {
                    mesh = meshFilters[i].sharedMesh,
                    transform = meshFilters[i].transform.localToWorldMatrix
                });

                // Kept sources are deactivated so they do not draw a second time next to the
                // combined mesh.
                if (!destroySourceMeshes)
                {
                    meshFilters[i].gameObject.SetActive(false);
                }
            }

            // Iterate over cells and create combined mesh instances
            foreach (var cell in _cells.Values)
            {
                // 32-bit indices let a single cell exceed 65535 vertices.
                cell.cellMeshFilter.mesh = new Mesh {indexFormat = IndexFormat.UInt32};
                cell.cellMeshFilter.mesh.CombineMeshes(cell.combineList.ToArray());
                results.Add(cell.cellMeshRenderer);
            }

            // The lookup lives only for one run, so every Run creates new cell objects even when
            // cells of the same name exist.
            _cells = null;

            // Destroy when the flag is set
            if (destroySourceMeshes)
            {
                for (int i = 0; i < meshFilters.Length; i++)
                {
                    // Destroy takes effect at the end of the frame, after the combined meshes are
                    // already built.
                    Destroy(meshFilters[i].gameObject);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the cell, creates an instance if needed. Sets up the structure.
        /// </summary>
        private CellData _GetCell(Transform t)
        {
            // Quantize cell coordinates
            int x = Mathf.FloorToInt(t.position.x / cellSize);
            // Flooring sends negative positions to their own cell: x = -0.5 with cellSize 10 gives
            // cell -1, not 0.
            int z = Mathf.FloorToInt(t.position.z / cellSize);

            // Determine if one exists, othwerwise create one
            string cellName = string.Format("Cell_{0}_{1}", x, z);
            // The cell name serves as both the dictionary key and the GameObject name.
            CellData result = null;

            if (!_cells.TryGetValue(cellName, out result))
            {
                // Cell does not exist, create
                var cell                = new GameObject(cellName){ transform = { parent = transform }};
                var meshRenderer        = cell.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = material;
                meshRenderer.motionVectorGenerationMode = motionVectors;

                var meshFilter          = cell.AddComponent<MeshFilter>();


                result                  = new CellData();
                result.cellMeshFilter   = meshFilter;
                result.cellMeshRenderer = meshRenderer;
                result.combineList      = new List<CombineInstance>();
                _cells.Add(cellName, result);
            }

            return result;
        }
    }
}
