using System;
using UnityEngine;

namespace TalviNix.Render
{
	/// <summary>
	/// Sets up materials to avoid missing shader stages in the build.
	/// </summary>
	public class MaterialInitializer : MonoBehaviour
	{
		[Serializable]
		public class MaterialSetup
		{
			public Material		material;
			public Shader		shader;
			public string[]		keywords;
		}

		public	MaterialSetup[]		materials;

		/// <summary>
		/// Awake is called when the script instance is being loaded.
		/// </summary>
		private void Awake()
		{
			for (int i = 0, n = materials.Length; i < n; i++)
			{
				var material = materials[i];

				// Entries without a material or a shader are skipped, keywords included.
				if (material != null && material.material != null && material.shader != null)
				{
					// The shader is assigned before the keywords so they are enabled on the new
					// shader.
					material.material.shader = material.shader;

					for (int j = 0, m = material.keywords.Length; j < m; j++)
					{
						// Keywords already on are left alone, and none are ever disabled here.
						if (!material.material.IsKeywordEnabled(material.keywords[j]))
						{
							material.material.EnableKeyword(material.keywords[j]);
						}
					}
				}
			}
		}
	}
}
