/*
 * Javelin asset extending the ranged hero settings with a surf velocity curve, a max surf turn, a
 * low heavy damage and a minimum speed.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "HeroWeaponParams_Javelin", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Javelin")]
	public class HeroWeaponParams_Javelin : HeroWeaponParams_Ranged
	{
		[Header("Header")]
		[Space]

		public AnimationCurve surfVelocityCurve;
		public float surfMaxTurn;
		public float surfLowHeavyDamage = 30;
		public float minSpeed = 4;
	}
}
