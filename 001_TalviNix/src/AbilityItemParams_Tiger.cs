using UnityEngine;
using TalviNix;
using TalviNix.Actors;
using TalviNix.Fx;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Tiger", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Tiger")]
	public class AbilityItemParams_Tiger : Gadget_AbilityItemParams
	{

	}
}
