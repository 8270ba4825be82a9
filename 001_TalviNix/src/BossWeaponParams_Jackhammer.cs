/*
 * Boss weapon asset for the Jackhammer. It groups melee damage and rage with an upgraded damage,
 * and a ranged effect with velocity, lifetime, damage, rage and width plus upgraded values. A
 * special rage attack has its own damage, motion, timing and two curves. SpecialAttackTime reports
 * specialTimer.
 */
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "BossWeaponParams_Jackhammer", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Jackhammer")]
	public class BossWeaponParams_Jackhammer : BossWeaponParams
	{
	    [Header("Melee")]
	    public float	meleeDamage = 20;
	    public float	meleeRage = 20;

	    [Header("Upgraded Melee")]
	    public float	upgradedMeleeDamage = 40;
	    
		[Header("Ranged")]
	    public float	rangedFxVelocity = 40;
	    public float	rangedFxMaxAliveTime = 1f;
	    public float	rangedDamage = 50;
	    public float	rangedRage = 50;
	    public float	rangedWidth = 7;

	    [Header("Upgraded Ranged")]
	    public float	upgradedRangedDamage = 35;
	    public float	upgradedRangedRage = 20;
	    public float	upgradedRangedAngle = 37;

	    [Header("Special Rage")]
	    public float	specialTimer = 10;
	    public float	specialHitDamage = 100;
	    public float	specialDmgPerSec = 40;
		public float	specialVelocity = 40;
		public float	specialAcceleration = 90;
		public float	specialBreaking = 20;
	    public float	specialTurnSpeed = 1f;
	    public float	specialTime = 2f;
        public float	specialVelocitySlowdownTime = 1f;
        public float    specialSlowdownInterruptFxEvery = 0.3f;
        /// <summary>
        /// Both curves have no initializer, so their keys come only from the stored asset.
        /// </summary>
        public AnimationCurve specialVelocitySlowdownCurve;
        public AnimationCurve driftTurnRateCurve;

        public override float SpecialAttackTime {
	    	get { return specialTimer; }
	    }
	}
}
