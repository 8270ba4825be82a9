/*
 * Int parameter asset: Value mode returns value, otherwise value times base, e.g. 3 on base 4
 * gives 12.
 */
using UnityEngine;

namespace TalviNix.Parameters
{
	[CreateAssetMenu(fileName = "ParameterIntValue", menuName = "TalviNix/Parameters/Int")]
	public class ParameterIntValue : ParameterValue<int>
	{
		public int 		value;

		public override int GetValue(int baseValue)
		{
			if (operation == ParameterContainer.Operation.Value)
			{
				return value;
			}

			return value * baseValue;
		}
	}
}
