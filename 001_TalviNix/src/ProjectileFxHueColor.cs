/*
 * Tints a projectile from a hue passed in data2[0].x before running the normal projectile play,
 * applying it to particles and trails, to an IColorable on the object, or to both.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
	public class ProjectileFxHueColor : ProjectileFx
	{
		public bool useHueOnColorable;
		public bool useHueOnBaseComponents = true;

		private IColorable _colorableHue;

		public override bool PlayFx(GameFxManager.PlayFxData fxData)
		{
			if (fxData != null && fxData.data2.Length > 0)
			{
				var hue = fxData.data2[0].x;
				// Full saturation and value; hue 0.5 gives (0, 1, 1).
				var color = Color.HSVToRGB(hue, 1f, 1f);

				if (useHueOnBaseComponents)
				{
					if (_particleFxColorable != null)
						_particleFxColorable.ColorableColor = color;

					for (int i = trails.Length - 1; i >= 0; i--)
						trails[i].startColor = color;
				}

				if (useHueOnColorable)
				{
					// The object's IColorable is looked up on first use and cached.
					if (_colorableHue == null)
						_colorableHue = GetComponent<IColorable>();

					if (_colorableHue != null)
						_colorableHue.ColorableColor = color;
				}
			}

			return base.PlayFx(fxData);
		}
	}
}
