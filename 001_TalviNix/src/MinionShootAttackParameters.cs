/*
 * Shooting minion attack asset adding flak damage and time, target lead settings, and projectile
 * speed, radius, spread and flak radius.
 */
namespace TalviNix 
{
    using UnityEngine;

	[CreateAssetMenu(fileName = "MinionShootAttackParameters", menuName = "TalviNix/Config/Minions/MinionShootAttack")]
	public class MinionShootAttackParameters : MinionAttackParameters
	{
		[Space]
		public float	flakDamage;
		public float 	flakTime;

		[Space]
		public bool		leadTarget = false;
		public float	leadProbability = 0;
		public float	leadDragRange = 0;

		[Space]
		public float	projectileSpeed = 20;
		public float	projectileRadius = 1;
		public float	spread = 2;
		public float	flakRadius = 2.0f;
		public float 	leadSpeedClamp = 30;
	}
}
