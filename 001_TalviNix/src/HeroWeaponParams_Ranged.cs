/*
 * Concrete ranged hero weapon asset, and the base of the Crossbow, Hatchets, Javelin and Spear
 * assets. It holds effects, projectile speeds, arch height and range for basic and heavy attacks,
 * then two rage attacks with damage, speed, distance bounds and arch. The second rage attack adds
 * a shot count and optional flak.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;

	[CreateAssetMenu(fileName = "HeroWeaponParams_Ranged", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Ranged")]
	public class HeroWeaponParams_Ranged : HeroWeaponParams
	{
		[Header("Primary Attack")]
		public GameFxAssetReference basicAttack;
		public GameFxAssetReference basicAttackHit;

		public GameFxAssetReference heavyAttack;
		public GameFxAssetReference heavyAttackHit;

		public float primaryAttackProjectileSpeed = 10;
		public float heavyAttackProjectileSpeed = 10;		
		public float basicAttackArchHeight = 10;
		public float basicAttackMaxTargetHeight = 4;

		/// <summary>
		/// A range of 5 to 40 by default.
		/// </summary>
		public float basicAttackMinRange = 5;
		public float basicAttackMaxRange = 40;

		[Header("Rage 1 Attack")]
		public GameFxAssetReference rage1Attack;
		public GameFxAssetReference rage1AttackHit;

		public float rage1Damage = 20;
		public float rage1ProjectileSpeed = 100;
		/// <summary>
		/// Min and max both default to 40 here and to 10 for rage 2, so by default each distance
		/// range is a single value.
		/// </summary>
		public float rage1MinDistance = 40;
		public float rage1MaxDistance = 40;
		public float rage1ArchHeight = 20;

		[Header("Rage 2 Attack")]
		public GameFxAssetReference rage2Attack;
		public GameFxAssetReference rage2AttackHit;

		public float rage2Damage = 20;
		public float rage2ProjectileSpeed = 100;
		public float rage2MinDistance = 10;
		public float rage2MaxDistance = 10;
		public float rage2ArchHeight = 20;
		public int rage2ShotsCount = 1;

		/// <summary>
		/// Groups with the flak range, time and effect below; the flag is on by default.
		/// </summary>
		public bool useRage2Flak = true;
		public float rage2FlakRange = 5;
		public float rage2FlakTime = 5;
		public GameFxAssetReference rage2Flak;
	}
}
