/*
 * Holds the tuning numbers for the Bread boss weapon as an asset made from the Unity Create menu,
 * grouped by attack and upgraded attack in the Inspector. Apart from the SpecialAttackTime
 * override, the class only stores values.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "BossWeaponParams_Bread", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Bread")]
	public class BossWeaponParams_Bread : BossWeaponParams
	{
		/// <summary>
		/// Replaces the base class's 0 with rageTimer, an int widened to float, so the default of
		/// 10 is reported as 10f.
		/// </summary>
		public override float SpecialAttackTime
		{
			get { return rageTimer; }
		}
		/// <summary>
		/// Header attributes only group fields in the Inspector; they change no values or
		/// serialization.
		/// </summary>
		[Header("Crumbs Attack")]

		public float bulletSpeed = 50;
		public int bulletDamage = 50;
		public int bulletRage = 50;
		public float flakRadius = 5;
		public int flakDamage = 15;
		public int flakRage = 15;
		public float bulletRadius = 1.5f;

		[Header("Upgraded Crumbs Attack")]

		public int upgradedFlakDamage = 70;
		public int upgradedFlakRage = 35;

		[Header("Upgraded Ballistics Attack")]
		public int upgradedBallisticsHeight = 15;
		public int upgradedBallisticsCount = 10;
		public int upgradedBallisticsSpreadMin = 9;
		public int upgradedBallisticsSpreadMax = 15;
		public float upgradedBallisticsSpeedMin = 40;
		public float upgradedBallisticsSpeedMax = 40;
		public float upgradedBallisticsRadius = 3.5f;
		public int upgradedBallisticsDamage = 30;
		public int upgradedBallisticsRage = 10;

		[Header("Melee Splat Attack")]
		public int splatDamage = 50;
		public int splatRage = 50;
		public bool splatMegaDamage = true;
		public int explodingMinionsCount = 2;
		public int maxExplodingMinionsCount = 5;

		[Header("Upgraded Melee Splat Attack")]
		public int upgradedSplatDamage = 50;
		public int bruteMinionsCount = 2;
		public int maxBruteMinions = 3;
		public int bruteMinionCooldown = 20;

		[Header("Special Rage Attack")]
		public int rageDamage = 100;
		public int rageTimer = 10;
		public bool rageMegaDamage = true;
	}
}
