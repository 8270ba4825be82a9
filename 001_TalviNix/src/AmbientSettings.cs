/*
 * Copies the three inspector colours into the scene's ambient sky, equator and ground lighting
 * each time the component is enabled.
 */
using UnityEngine;

namespace TalviNix
{
	public class AmbientSettings : MonoBehaviour 
	{
		public Color equatorColor;
		public Color groundColor;
		public Color skyColor;

		private void OnEnable()
		{
	        RenderSettings.ambientEquatorColor = equatorColor;
	        RenderSettings.ambientGroundColor = groundColor;
	        RenderSettings.ambientSkyColor = skyColor;
		}
	}
}
