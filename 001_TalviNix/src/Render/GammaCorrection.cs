/*
 * Post-process that blits the camera image through a material given the reciprocal of gamma, e.g.
 * gamma 2 sets _Gamma to 0.5.
 */
using System.Xml.Schema;
using UnityEngine;

namespace TalviNix.Render
{
	public class GammaCorrection : MonoBehaviour
	{
		public float gamma = 1f;
		public Material gammaMaterial;

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (gammaMaterial)
			{
				gammaMaterial.SetFloat("_Gamma", 1f / gamma);
				Graphics.Blit(source, destination, gammaMaterial);
			}
		}
	}
}
