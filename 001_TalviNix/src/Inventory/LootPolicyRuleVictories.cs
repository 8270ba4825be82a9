/*
 * Adds a victory-count condition to the base rule: with repeat it passes whenever the count is a
 * multiple of victories, e.g. 3 passes at 0, 3 and 6; otherwise only at exactly that count.
 */
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootPolicyRuleVictories", menuName = "TalviNix/Inventory/LootPolicyRuleVictories")]
	public class LootPolicyRuleVictories : LootPolicyRule
	{
		public int victories = 1;
		public bool repeat;

		protected override bool _IsValid()
		{
			if(!base._IsValid())
			{
				return false;
			}
			
			if(repeat)
			{
				if(ProgressionManager.PlayerProgressionData.victories % victories == 0)
				{
					return true;
				}
			}
			else
			{
				if(victories == ProgressionManager.PlayerProgressionData.victories)
				{
					return true;
				}
			}

			return false;
		}
	}
}
