using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Parameter definition for the Dual Wield ability.
	/// </summary>
	[CreateAssetMenu(fileName = "AbilityItemParams_DualWield", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_DualWield")]
	public class AbilityItemParams_DualWield: Gadget_AbilityItemParams {
		/// <summary>
		/// Added to the melee damage multiplier while active and removed after.
		/// </summary>
		public	float						damageMultiplierAdditive				= 1.2f;
	}
}
