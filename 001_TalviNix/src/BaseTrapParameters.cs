/*
 * Editor-creatable asset type for trap hazard settings, adding nothing to HazardParameters.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "HazardParameters", menuName = "TalviNix/Config/Traps/Trap")]
	public class BaseTrapParameters : HazardParameters
	{
	}
}
