/*
 * Crossbow asset extending the ranged hero settings with a spread attack (charge limit, arc per
 * arrow, randomness and a curve) and grenade values.
 */
namespace TalviNix
{
	using TalviNix.Assets;
	using UnityEngine;

	[CreateAssetMenu(fileName = "HeroWeaponParams_Crossbow", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Crossbow")]
	public class HeroWeaponParams_Crossbow : HeroWeaponParams_Ranged
	{
		[Header("Spread Attack")]
		public int maxCharge = 5;
		public float spreadArcPerArrow = 15;
		public float spreadArcRandomness = 5;
		public AnimationCurve spreadCurve;

		//GRENADE
		[Header("Grenade Attack")]
		public int grenadeDamage = 55;
		public float grenadeExplosionRadius = 10;
		public float grenadeExplosionTime = 0.4f;
		public int grenadeRage = 10;
		public int grenadeSpeed = 40;
		public int grenadeDistance = 55;
		public int grenadeHeight = 10;
	}
}
