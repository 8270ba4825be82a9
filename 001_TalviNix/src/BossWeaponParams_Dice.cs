/*
 * Holds the tuning numbers for the Dice boss weapon as an asset made from the Unity Create menu.
 * It covers the melee roll, the roll projectile, the tongue and the special attack, with upgraded
 * variants where listed. Beyond the SpecialAttackTime override, the class only stores values.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "BossWeaponParams_Dice", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Dice")]
	public class BossWeaponParams_Dice : BossWeaponParams
	{
		/// <summary>
		/// Returns the int specialTimer widened to float, not the float specialTime field further
		/// down. The two are separate settings, so changing specialTime does not affect this value.
		/// </summary>
		public override float SpecialAttackTime
		{
			get { return specialTimer; }
		}

		[Header("Melee Attack")]
		public float meleeRollTime = 0.65f;
		public float meleeUnrollTimeMultiplier = 1.5f;
		public float meleeUnrollThreshold = 0.4f;
		public float meleeDamage = 10;
		public float meleeRage = 10;
		public bool meleeMegaDamage = true;

		[Header("Upgraded Melee Attack")]
		public float upgradedMeleeDamage = 10;
		public float upgradedMeleeRage = 10;

		[Header("Upgraded Roll Projectile")]
		public float rollProjectileVelocity = 40;
		public float rollProjectileAliveTime = 0.6f;
		public float rollProjectileDamage = 30;
		public float rollProjectileRage = 20;
		public float rollProjectileRadius = 7;
		public float rollProjectilesAngle = 22.5f;

		[Header("Tongue Attack")]
		public float tongueDamage = 10;
		public float tongueRage = 10;
		public float tongueTargetDistance = 50;
		public float tongueTargetSpread = 10;

		[Header("Upgraded Tongue Attack")]
		public float upgradedTongueDamage = 20;
		public float upgradedTongueRage = 10;
		public float upgradedTongueTargetDistance = 70;
		public float upgradedTongueTargetSpread = 15;

		[Header("Tongue General Settings")]
		public float tongueAttackDuration = 0.5f;
		public float tongueAttackInterruptableAfter = 0.5f;
		public float tongueAttackSpawnInterval = 1;
		public float tongueStretchTime = 0.3f;
		public float tongueRetreatTime = 0.15f;
		public float tongueCatchRetreatTime = 1.5f;
		public float tongueAreaRadius = 1.85f;

		[Header("Special Attack")]
		public float specialDamage = 150;
		public float specialTime = 4;
		public float specialTurn = 50;
		public float specialVelocity = 40;
		public int specialTimer = 10;

		/// <summary>
		/// Space only adds a gap in the Inspector. The two curves have no initializer, so their
		/// shape comes entirely from the asset.
		/// </summary>
		[Space]
		public AnimationCurve tongueAttackCurve;
		public AnimationCurve specialVelocityCurve;
	}
}
