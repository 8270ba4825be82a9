/*
 * Holds the buzzing fly's tuning values as an asset. The actor blends each min/max pair with a
 * random value whenever it needs a duration, cooldown or range.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix {
	[CreateAssetMenu(fileName = "BuzzingFlyMinionParameters", menuName = "TalviNix/Config/Minions/BuzzingFlyMinionParameters")]
	public class BuzzingFlyMinionParameters : MinionParameters {
		[Header("Healing")]
		public float healAmount = 100f;
		public float healingInterval = 1f;

		[Header("Special Movement")]
		public float minBuzzingRange = 15f;
		public float maxBuzzingRange = 30f;
		public float changeBuzzingTargetCooldownMin = 2f;
		public float changeBuzzingTargetCooldownMax = 3f;
		public float changeBuzzingTargetPositionCooldonwMin = 2f;
		public float changeBuzzingTargetPositionCooldonwMax = 3f;
		public float breakingAcceleration = 1e+2f;

		[EnumFlags]
		public TargetAffiliation buzzingTargetAffiliation = TargetAffiliation.HeroArmy;

		public float minBuzzingDuration = 4f;
		public float maxBuzzingDuration = 12f;
		public float minMustRestDuration = 1.5f;
		public float maxMustRestDuration = 2f;

		[Range(0f, 1f)]
		public float mvSqThreshold = 0.3f;
	}
}
