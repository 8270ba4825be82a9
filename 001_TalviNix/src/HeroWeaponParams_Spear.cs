/*
 * Spear asset extending the ranged hero settings. It adds shield block amount and damage taken
 * multiplier, charge levels with a max shot speed multiplier, a movement multiplier, lifesteal
 * ratio and a charge gradient. It also sets rage 2 mini projectile values.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;

	[CreateAssetMenu(fileName = "HeroWeaponParams_Spear", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Spear")]
	public class HeroWeaponParams_Spear : HeroWeaponParams_Ranged
	{
		[Space]
		public int shieldBlockAmmount = 500;
		public float shieldedDamageTakenMultiplier = 0.2f;
		public int chargeLevels = 4;

		public float chargeShotSpeedMultiplierMax = 2;
		public float movementSpeedMultiplier = 0.5f;
		
		public float chargedProjectileLifestealRatio = 1;

		public Gradient chargeGradient;

		[Space]
		public GameFxAssetReference rage2MiniProjectileFx;
		/// <summary>
		/// The mini projectile fields are ints with no initializers, so they start at 0 and take
		/// only whole numbers, including the speed bounds.
		/// </summary>
		public int rage2MiniProjectilesCount;
		public int rage2MiniProjectilesDamage;
		public int rage2MiniProjectilesSpread;
		public int rage2MiniProjectilesSpeedMin;
		public int rage2MiniProjectilesSpeedMax;
		public float rage2DetonationDelay = 1;
	}
}
