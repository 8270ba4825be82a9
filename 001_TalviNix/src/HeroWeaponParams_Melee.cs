/*
 * Concrete melee hero weapon asset, and the base of the Axe, Fist and Scyte assets. It adds a
 * special jump distance, hit and special attack effects, a rage attack damage and special ranged
 * distance and time.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;

	[CreateAssetMenu(fileName = "HeroWeaponParams_Melee", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Melee")]
	public class HeroWeaponParams_Melee : HeroWeaponParams
	{
		[Header("Special Jump")]
		public float specialAttackJumpDistance;

		[Header("Fx")]
		public GameFxAssetReference hit;
		public GameFxAssetReference specialAttack;
		public GameFxAssetReference specialAttackHit;

		[Header("Rage Attack")]
		[Space]
		public float specialAttackDamage = 60;

		[Header("Special Ranged")]
		public float specialAttackRangedDistance = 30;
		public float specialAttackRangedTime = 1;
	}
}
