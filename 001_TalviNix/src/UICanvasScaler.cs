using TalviNix;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	/// <summary>
	/// A CanvasScaler that also exposes its screen-size scaling maths as a static helper, so it can
	/// be used without a scaler instance.
	/// </summary>
	public class UICanvasScaler : CanvasScaler
	{
		private const float kLogBase = 2;

		/// <summary>
		/// The scaler argument is ignored. This always runs this component's own Handle.
		/// </summary>
		public void OverrideHandle(CanvasScaler scaler)
		{
			Handle();
		}

		/// <summary>
		/// Tweak of CanvasScaler.HandleScaleWithScreenSize(Vector2, int) to output float
		/// </summary>
		/// <param name="referenceResolution"></param>
		/// <param name="matchWidthOrHeight"></param>
		/// <param name="scaleFactor"></param>
		public static void HandleScaleWithScreenSize(Vector2 referenceResolution, float matchWidthOrHeight, out float scaleFactor)
		{
			// Example: with a 1920x1080 reference on a 3840x1080 screen and match 0, logWidth is
			// 1, so the factor is 2. With match 1, logHeight is 0, so the factor is 1.
			Vector2 screenSize = new Vector2(Screen.width, Screen.height);

			// We take the log of the relative width and height before taking the average.
			// Then we transform it back in the original space.
			// the reason to transform in and out of logarithmic space is to have better behavior.
			// If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
			// In normal space the average would be (0.5 + 2) / 2 = 1.25
			// In logarithmic space the average is (-1 + 1) / 2 = 0
			float logWidth = Mathf.Log(screenSize.x / referenceResolution.x, kLogBase);
			// A zero reference size on either axis divides by zero, and the factor comes out
			// infinite or NaN.
			float logHeight = Mathf.Log(screenSize.y / referenceResolution.y, kLogBase);
			float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight);
			scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
		}
	}
}
