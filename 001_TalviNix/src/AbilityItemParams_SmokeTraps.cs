/*
 * Editor-created settings for the smoke-trap ability, adding trap counts, timings, damage,
 * hitpoints and smoke triggers to the shared ability parameters; the effect class reads the
 * inherited cooldown and duration.
 */
using UnityEngine;
using TalviNix;
using TalviNix.Assets;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_SmokeTraps", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_SmokeTraps")]
	public class AbilityItemParams_SmokeTraps : Gadget_AbilityItemParams
	{
		[Header("Trap Params")]

		public int totalMaxShroomCount = 20;
		public float minBossDistance = 3f;
		public float detonateTime = 1f;
		public float expireTime = 12f;
		public float smokeCloudDuration = 1f;
		public float smokeCloudDamage = 10f;
		public int totalActorHitpoints = 200;
		public float despawnTime = 1f;
		public bool smokeOnExpand = true;
		public bool smokeOnDeath = true;
		public bool smokeOnExpire = true;
	}
}
