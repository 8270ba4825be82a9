/*
 * Tiger settings add nothing to Gadget_AbilityItemParams; the effect reads only the inherited
 * cooldown.
 */
using UnityEngine;
using TalviNix;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Tiger", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Tiger")]
	public class AbilityItemParams_Tiger : Gadget_AbilityItemParams
	{

	}
}
