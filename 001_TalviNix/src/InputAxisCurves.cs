/*
 * Shapes gamepad axes: each magnitude goes through gamepadInputCurve, keeps its sign, then gets
 * its axis multiplier. For example, x = -0.5 with curve(0.5) = 0.25 gives -0.35.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(menuName = "TalviNix/Config/Misc/Input Axis Curves")]
	public class InputAxisCurves : ScriptableObject
	{
		public float horzizontalMultiplier = 1.4f;
		public float verticalMultiplier = 1.0f;

		public AnimationCurve gamepadInputCurve;

		public void GetAxis(float inputX, float inputY, out float outX, out float outY)
		{
			outX = Mathf.Sign(inputX) * gamepadInputCurve.Evaluate(Mathf.Abs(inputX)) * horzizontalMultiplier;
			outY = Mathf.Sign(inputY) * gamepadInputCurve.Evaluate(Mathf.Abs(inputY)) * verticalMultiplier;
		}
	}
}
