/*
 * Hatchets asset extending the ranged hero settings with a heavy attack arc length and width, a
 * starting angular offset, lerp cycles and a turn count to stop after.
 */
namespace TalviNix
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "HeroWeaponParams_Hatchets", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Hatchets")]
	public class HeroWeaponParams_Hatchets : HeroWeaponParams_Ranged
	{
		[Space]
		public float heavyAttackArcLength = 50f;
		public float heavyAttackArcWidth = 45;
		public float startAngularOffset = 10f;
		public float relativeEntityLerpCycles = 1;
		public float stopAfterTurns = 1;
	}
}
