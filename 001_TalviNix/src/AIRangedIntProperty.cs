/*
 * Integer property clamped to min..max, with a normal value in 0..1 computed the same way as in
 * the float ranged property.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class AIRangedIntProperty : AIProperty 
	{
		public int		startValue;
		public int		min;
		public int		max;
		private int		_value;

		public int Value {
			get {
				return _value;
			}
			set {
				_value = Mathf.Clamp (value, min, max);
				// The float cast avoids integer division: with min 0 and max 4, a value of 1 gives
				// 0.25 rather than 0.
				if (min == max)
					normalValue = 0f;
				else
					normalValue = ((float)(_value - min)) / (max - min);
			}
		}

		private void Start ()
		{
			Value = startValue;
		}

		public override bool EqualValue (AIProperty other)
		{
			AIRangedIntProperty property = other as AIRangedIntProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIRangedIntPropertyReference : AIPropertyReference<AIRangedIntProperty> 
	{
	}
}
