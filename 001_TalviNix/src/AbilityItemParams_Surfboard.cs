/*
 * Editor-created surfing settings; SurfRoutine reads the speed and acceleration fields each
 * physics step, while the effect reads the inherited cooldown and duration.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Surfboard", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Surfboard")]
	public class AbilityItemParams_Surfboard : Gadget_AbilityItemParams
	{
		[Header("Normal Movement")]
		public float maxSpeed;

		public float minSpeed;

		public float maxAcceleration;

		[Header("Evade Movement")]
		public float maxDodgeSpeed;

		public float maxDodgeAcceleration;

		public float dashTimeMultiplier = 0.2f;

		[Header("State modifiers")]
		public float damageTakenModifier = 0.2f;
	}
}
