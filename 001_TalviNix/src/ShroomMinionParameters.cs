/*
 * Editor-creatable asset of shroom minion tuning values on top of MinionParameters, with defaults
 * such as a spread distance of 40 and an alive time of 15.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "ShroomMinionParameters", menuName = "TalviNix/Config/Minions/ShroomMinionParameters")]
	public class ShroomMinionParameters : MinionParameters
	{
		public float spreadDistance = 40;
		public float minRepositionTime = 1f;
		public float maxRepositionTime = 5f;
		public float staggerTime = 0.3f;
		public float waitTime = 2f;
		public float aliveTime = 15f;
	}
}
