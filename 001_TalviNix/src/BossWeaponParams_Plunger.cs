/*
 * Boss weapon asset for the Plunger. Melee, ranged and rage attacks each get damage, rage or
 * radius values and a mega damage flag, and each has an upgraded twin group. SpecialAttackTime
 * reports rageTimer.
 */
namespace TalviNix
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "BossWeaponParams_Plunger", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Plunger")]
	public class BossWeaponParams_Plunger : BossWeaponParams
	{
		[Header("Melee Attack")]
	    public float	meleeAttackDamage = 100;
	    public float	meleeAttackRage = 50;
	    public bool		meleeMegaDamage = true;

		/// <summary>
		/// Each upgraded group mirrors its base group field for field; by default damage rises from
		/// 100 to 120 while rage stays at 50.
		/// </summary>
		[Header("Upgraded Melee Attack")]
		public float	upgradedMeleeAttackDamage = 120;
		public float	upgradedMeleeAttackRage = 50;
		public bool		upgradedMeleeMegaDamage = true;

		[Header("Ranged Attack")]
		public float	rangedAttackDamage = 100;
		public float	rangedAttackRage = 50;
		public bool		rangedMegaDamage = true;

		[Header("Upgraded Ranged Attack")]
		public float	upgradedRangedAttackDamage = 120;
		public float	upgradedRangedAttackRage = 50;
		public bool		upgradedRangedMegaDamage = true;

		[Header("Rage Attack")]
	    public float	rageDamage = 400;
	    public float	rageRadius = 30;
	    public float	suckRadius = 70;
	    public bool		rageMegaDamage = true;
		/// <summary>
		/// An int, converted to float by SpecialAttackTime, so the default 10 is reported as 10f.
		/// </summary>
		public int		rageTimer = 10;

		[Header("Upgraded Rage Attack")]
		public float	upgradedRageDamage = 500;
		public float	upgradedRageRadius = 40;
		public float	upgradedSuckRadius = 90;
		public bool		upgradedRageMegaDamage = true;

	    public override float SpecialAttackTime {
	    	get { return rageTimer; }
	    }
	}
}
