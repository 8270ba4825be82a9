/*
 * Ranks water quality with explicit values, from Low at zero up to High at two.
 */
namespace UnityStandardAssets.Water
{
	public enum WaterQuality
	{
		High = 2,
		Medium = 1,
		Low = 0
	}
}
