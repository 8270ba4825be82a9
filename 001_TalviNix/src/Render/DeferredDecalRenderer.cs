using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace TalviNix.Render
{
	/// <summary>
	/// Renders deferred decals through a command buffer.
	/// Attach this script to the main camera. Creates a command buffer that draws decal meshes into the camera target before image effects.
	/// </summary>
	[ExecuteInEditMode]
	public class DeferredDecalRenderer : MonoBehaviour
	{
		public Mesh m_CubeMesh;

		// Our custom command buffers
		private CommandBuffer	_afterLightingBuffer;
		private CommandBuffer	_afterDepthBuffer;

		// The reference to our camera
		private Camera _camera;

		/// <summary>
		/// When the component gets activated, we create and attach the command buffer.
		/// </summary>
		public void OnEnable()
		{
			_camera = GetComponent<Camera>();

			_afterLightingBuffer		= new CommandBuffer();
			_afterLightingBuffer.name = "Deferred Decals";
			// BeforeImageEffects places the decals after lighting but before post effects read the
			// camera target.
			_camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, _afterLightingBuffer);
		}

		/// <summary>
		/// Just a cleanup
		/// </summary>
		private void OnDisable()
		{
			if (_camera && _afterLightingBuffer != null)
			{
				// Removal must use the same camera event the buffer was added to in OnEnable.
				_camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _afterLightingBuffer);
			}
		}

		/// <summary>
		/// Each time we render the camera, fill the buffer with the decal draw commands.
		/// </summary>
		private void OnPreRender()
		{
			// The buffer is refilled every frame, so clearing first keeps last frame's draws from
			// repeating.
			_afterLightingBuffer.Clear();
			var deferredDecals = DeferredDecalSystem.instance;
			_afterLightingBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget, BuiltinRenderTextureType.CameraTarget);
			foreach (var decalDiffuse in deferredDecals.m_DecalsDiffuse)
			{
				// Every decal draws the one shared cube mesh, placed by its own transform, with
				// submesh 0 and shader pass 0.
				_afterLightingBuffer.DrawMesh(m_CubeMesh, decalDiffuse.transform.localToWorldMatrix, decalDiffuse.m_Material, 0, 0, decalDiffuse.MaterialProperties);
			}
		}
	}
}
