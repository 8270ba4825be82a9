/*
 * Boss gadget asset with two minion limits, one for alive and one for spawning minions, each
 * defaulting to 2.
 */
using UnityEngine;

namespace TalviNix 
{
	[CreateAssetMenu(fileName = "BossGadgetParams_FlyingHealer", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_FlyingHealer")]
	public class BossGadgetParams_FlyingHealer : BossGadgetParams
	{
		[Header("Healing Parameters")]
        public int maxNumberOfAliveMinions = 2;
        public int maxNumberOfSpawningMinions = 2;
	}
}
