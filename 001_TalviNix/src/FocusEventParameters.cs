using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// How the game camera swoops onto a target for a camera event: over time seconds it moves
	/// zoomDistance of the way from its start (raised by extraTargetHeight) to the target along
	/// zoomCurve, and turns to it along focusCurve.
	/// </summary>
	public class FocusEventParameters : ScriptableObject
	{
		public float time = 1f;
		public float zoomDistance = 0.5f;
		public float extraTargetHeight;
		public AnimationCurve zoomCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		public AnimationCurve focusCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		/// <summary>
		/// Keeps the camera on the target after the swoop until something releases it.
		/// </summary>
		public bool doNotRecoverAutomatically;
	}
}
