/*
 * Float parameter asset: in Value mode it replaces the base, otherwise it scales it, e.g. 1.5 on
 * base 4 gives 6.
 */
using UnityEngine;

namespace TalviNix.Parameters
{
	[CreateAssetMenu(fileName = "ParameterFloatValue", menuName = "TalviNix/Parameters/Float")]
	public class ParameterFloatValue : ParameterValue<float>
	{
		public float 	value;

		public override float GetValue(float baseValue)
		{
			if (operation == ParameterContainer.Operation.Value)
			{
				return value;
			}

			return value * baseValue;
		}
	}
}
