/*
 * Designer-edited settings asset for the gatling ability, read by both its effect and its item.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Gatling", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Gatling")]
	public class AbilityItemParams_Gatling : Gadget_AbilityItemParams
	{
		public float activationTime = 0.35f;
		public float maxFireRate;
		public float maxSpinUpTime;
		public float maxSpinDownMultiplier;
		public float barrelRotatePerShot = 15f;
		public float maxSpreadAngle = 5f;
		/// <summary>
		/// Evaluated at the warm time in seconds; its value times maxFireRate gives shots per
		/// second.
		/// </summary>
		public AnimationCurve fireRateSpinUp;
		public float projectileSpeed;
		public float damage;
		public float movementSpeedMultiplier;
		public AnimationCurve vibrationCurve;
	}
}
