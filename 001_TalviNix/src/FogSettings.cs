/*
 * Pushes the inspector fog colour and start and end distances into the scene render settings
 * whenever the component is enabled.
 */
using UnityEngine;

namespace TalviNix
{
	public class FogSettings : MonoBehaviour 
	{
	    public Color color;
	    public float startDistance;
	    public float endDistance;

	    private void OnEnable()
	    {
	        RenderSettings.fogColor = color;
	        RenderSettings.fogStartDistance = startDistance;
	        RenderSettings.fogEndDistance = endDistance;
	    }
	}
}
