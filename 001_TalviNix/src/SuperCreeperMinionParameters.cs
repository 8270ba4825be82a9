/*
 * Editor-created settings asset for the boss creeper that adds leap, heal beetle, chewing and
 * bullet values to the creeper parameters; SuperCreeperMinion and SuperCreeperMinionAttack cast
 * their parameters to this type.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "SuperCreeperMinionParameters", menuName = "TalviNix/Config/Minions/SuperCreeperMinion")]
	public class SuperCreeperMinionParameters : CreeperMinionParameters
	{
		[Header("Leap Attack")]
		public float leapTotalTime = 1.2f;
		/// <summary>
		/// Seconds from the start of leap movement during which the landing point keeps following
		/// the target.
		/// </summary>
		public float leapHeadingUpdateExtraTime = 0.5f;
		public float leapAfterStunChance = 0.7f;
		/// <summary>
		/// A followed target farther than this sets leap patience to zero.
		/// </summary>
		public float leapToTargetMinRange = 33;
		public float leapNotAttackingMinPatience = 2;
		public float leapNotAttackingMaxPatience = 8;
		public float stompDamage = 100;
		
		[Header("Heal Beetle Attack")]
		public float beetleChaseMinHpRatio = 0.5f;
		public int healBeetleMaxCount = 5;
		public int healBeetleSpawnCount = 2;
		public float healBeetleSpawnCooldown = 4;
		public float biteAttackRange = 5;
		public float healBeetleChaseMinCooldown = 2;
		public float healBeetleChaseMaxCooldown = 14;
		
		[Header("Chewing")]
		public float biteTime = 1.4f;
		public float chewTime = 2;
		/// <summary>
		/// Chew chance added after each bite that ends without a chew.
		/// </summary>
		public float biteChewChance = .2f;
		
		[Header("Alternate Fire Attack")]
		public float bulletSpeed = 12;
		/// <summary>
		/// Degrees of random yaw either side of the aim.
		/// </summary>
		public float bulletSpread = 5;
		public float bulletFireInterval = 0.5f;
		public float bulletDamage = 20;

	}
}
