using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Marks a renderer whose model is drawn as an outline in myColor where scenery hides it.
	/// </summary>
	public class OutlineOccludeeRenderer : MonoBehaviour
	{
		public Color myColor = Color.white;
	}
}
