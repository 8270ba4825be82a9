/*
 * Boss weapon asset for the Warhog. It holds gun hit values, cannon flak and fire flak values, and
 * two melee hits with stun durations. It also holds melee upgrade buffs and a rage attack of flak
 * plus a rocket salvo, with an upgraded copy of each rage value. Effect references sit among the
 * numbers, and SpecialAttackTime reports specialTimer.
 */
namespace TalviNix
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "BossWeaponParams_Warhog", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Warhog")]
	public class BossWeaponParams_Warhog : BossWeaponParams
	{
	    public int 		gunHitDamage = 40;
	    public int 		gunHitRage = 10;
	    public float	fireRate = 10;
	    public float	maxSpreadDistance = 10;
	    /// <summary>
	    /// Header labels the field it is attached to, so in the inspector this label shows above
	    /// gunHitFx, after the four fields before it.
	    /// </summary>
	    [Header("Primary Attack")]
	    public GameFxAssetReference gunHitFx;
	    public AnimationCurve accuracyCurve;

	    public float	cannonFlakRadius = 5;
	    public float	cannonFireRate = 0.7f;
	    public float	cannonFlakDamage = 55;
	    public float	cannonFlakRage = 5;
	    public float	cannonFlakTime = 0.3f;
	    public float	cannonBulletSpeed = 40;
	    
	    [Space]
	    public float	cannonFireFlakTime = 1.4f;
	    public float 	cannonFireFlakDamage = 20;
	    public float	cannonFireFlakRage = 1;

	    [Header("Primary Upgraded Attack")]
	    [Space]
	    public GameFxAssetReference cannonExplosionFlakFx;
	    public GameFxAssetReference cannonProjectileFx;

	    /// <summary>
	    /// Two melee hits are described by parallel fields suffixed 1 and 2, each a damage, rage
	    /// and stun duration; both default to 100, 100 and 2.
	    /// </summary>
	    public int 		meleeHitDamage1 = 100;
		public int		meleeHitRage1 = 100;
		public float	stunDuration1 = 2;

		public int 		meleeHitDamage2 = 100;
		public int		meleeHitRage2 = 100;		
		public float	stunDuration2 = 2;

	    [Header("Secondary Upgraded Attack")]
	    public float	meleeUpgradeDamageBuff = 0.2f;
	    public float	meleeUpgradeSpeedBuff = 0.2f;

	    [Space]
	    [Header("Secondary Attack")]
	    public GameFxAssetReference meleeHitFx;

	    /// <summary>
	    /// Backs SpecialAttackTime at the end of the class.
	    /// </summary>
	    public float	specialTimer = 10;

	    public float	rageFlakDamage = 200;
	    public float	rageFlakRadius = 30;
	    public float	rageFlakDuration = 0.2f;

	    public float	rageSalvoDuration = 5;
	    /// <summary>
	    /// Declared as float though it counts rockets, as is its upgraded twin.
	    /// </summary>
	    public float	rageSalvoRocketCount = 10;
	    public float 	rageSalvoRadius = 20;
	    public float	rocketVelocity = 14;

	    /// <summary>
	    /// The upgraded rage fields mirror the base ones; by default only flak damage differs, 250
	    /// against 200.
	    /// </summary>
	    public float	rageFlakDamageUpgraded = 250;
		public float	rageFlakRadiusUpgraded = 30;
		public float	rageSalvoDurationUpgraded = 5;
		public float	rageSalvoRocketCountUpgraded = 10;
		public float	rageSalvoRadiusUpgraded = 20;
		public float	rocketVelocityUpgraded = 14;

	    [Space]
	    [Header("Rage Attack")]
	    public GameFxAssetReference rageProjectileFx;
	    public GameFxAssetReference rageFlakFx;
	    public GameFxAssetReference rageHitFx;

	    [Space]
	    public GameFxAssetReference rageProjectileFxUpgraded;

	    public override float SpecialAttackTime {
	    	get { return specialTimer; }
	    }
	}
}
