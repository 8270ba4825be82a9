/*
 * Boss weapon asset for the Fortress. Its inspector groups cover obstacles and their upgraded hit
 * points, minion spawning counts and egg delays, the flak weapon, and a rage projectile attack.
 * SpecialAttackTime reports the rage timer.
 */
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "BossWeaponParams_Fortress", menuName = "TalviNix/Config/Boss/Weapons/BossWeaponParams_Fortress")]
	public class BossWeaponParams_Fortress : BossWeaponParams
	{
	    [Header("Obstacles")]
	    public float	obstacleRadius = 1.5f;
	    public float	obstacleMaxCount = 20;
	    public float	obstacleHitpoints = 30;
	    public float 	obstacleMaxAliveTime = 10;
	    public float	obstacleRespawnTime	= 5;
	    public float	obstacleMinDistFromBoss = 15;
	    public float	defenseWallsRadius = 22;

	    [Header("Upgraded Obstacles")]
	    public float	upgradedObstacleHitpoints = 40;

		[Header("Minions")]
		public float	minionsSpawnInterval = 3;
		public int		rangedMinionsCount = 10;
		public int		bruteMinionsCount = 3;
	    public int      eggMinionsCount = 3;
		/// <summary>
		/// Egg delays are whole numbers, 5 to 15 by default, unlike the float timings around them.
		/// </summary>
		public int 		eggSpawnDelayMin = 5;
        public int 		eggSpawnDelayMax = 15;

        [Header("FortressWeapon")]
	    public float	flakDamage = 100;
	    /// <summary>
	    /// Has no initializer, so a newly created asset starts this at 0.
	    /// </summary>
	    public float	flakRage;
	    public float	flackRadius = 3f;
	    public float	flackTime = 0.3f;
	    public float    projectileSpeed = 100f;
		public float	attackInterval = 0.7f;

	    [Header("Rage")]
	    public int		rageTimer = 10;
	    public float	rageProjectileTime = 2f;
		public float	rageProjectileDistance = 100;
		public float	rageDamage = 200;
		public float	rageProjectileWidth = 10;

		/// <summary>
		/// Reports rageTimer through the override, with the int converted implicitly to float, so
		/// the default 10 comes back as 10f.
		/// </summary>
		public override float SpecialAttackTime {
	    	get { return rageTimer; }
	    }
	}
}
