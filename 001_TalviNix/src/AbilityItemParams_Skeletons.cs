/*
 * Skeleton ability settings: maxSkeletons caps live skeletons and respawnDelay is the pause in
 * seconds before refilling after one dies.
 */
using UnityEngine;
using TalviNix;
using TalviNix.Assets;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Skeletons", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Skeletons")]
	public class AbilityItemParams_Skeletons : Gadget_AbilityItemParams
	{
		public int maxSkeletons;
		public float respawnDelay = 1f;
	}

}
