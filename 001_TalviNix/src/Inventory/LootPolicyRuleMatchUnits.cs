/*
 * Adds a random roll to the base rule: the chance, in percent, is checkpointProbability when
 * matchTimeUnits is a non-zero multiple of matchUnitsCheckpoint, else baseProbability.
 */
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootPolicyRuleMatchUnits", menuName = "TalviNix/Inventory/LootPolicyRuleMatchUnits")]
	public class LootPolicyRuleMatchUnits : LootPolicyRule
	{
		public int matchUnitsCheckpoint = 1;
		
		public float baseProbability;
		public float checkpointProbability;

		protected override bool _IsValid()
		{
			if(!base._IsValid())
			{
				return false;
			}

			float probability = baseProbability;
			int units = ProgressionManager.PlayerProgressionData.matchTimeUnits;
			if(units != 0 && units % matchUnitsCheckpoint == 0)
			{
				probability = checkpointProbability;
			}

			// E.g. checkpoint 5 with 10 units uses checkpointProbability; a probability of 100
			// always passes because the roll includes 100.
			return Random.Range(0.0f, 100.0f) <= probability;
		}
	}
}
