/*
 * Float property clamped to min..max whose normal value is its position within that range.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class AIRangedFloatProperty : AIProperty 
	{
		public float	startValue;
		public float	min;
		public float	max;
		private float	_value;

		public float Value {
			get {
				return _value;
			}
			set {
				_value = Mathf.Clamp (value, min, max);
				// Equal bounds give a normal of 0 instead of dividing by zero. With min 0 and max
				// 10, a value of 15 clamps to 10 with a normal of 1, and 2.5 gives 0.25.
				if (min == max)
					normalValue = 0f;
				else
					normalValue = (_value - min) / (max - min);
			}
		}

		public override bool EqualValue (AIProperty other)
		{
			AIRangedFloatProperty property = other as AIRangedFloatProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}

		private void Start ()
		{
			Value = startValue;
		}
	}

	[Serializable]
	public class AIRangedFloatPropertyReference : AIPropertyReference<AIRangedFloatProperty> 
	{
	}
}
