/*
 * Float AI property that starts from startValue and whose normal value is the raw, unscaled value.
 */
using System;

namespace TalviNix
{
	public class AIFloatProperty : AIProperty 
	{
		public float	startValue;
		private float	_value;

		public float Value {
			get {
				return _value;
			}
			set {
				_value = value;
				// There is no clamping, so a value of 3.5 gives a NormalValue of 3.5;
				// AIRangedFloatProperty is the type that yields a 0..1 normal value.
				normalValue = _value;
			}
		}

		private void Start ()
		{
			Value = startValue;
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIFloatProperty property = target as AIFloatProperty;
			if (property)
			{
				property.Value = Value;
				return true;
			}
			return false;
		}

		public override void Reset ()
		{
			Value = startValue;
		}

		public override bool EqualValue (AIProperty other)
		{
			AIFloatProperty property = other as AIFloatProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIFloatPropertyReference : AIPropertyReference<AIFloatProperty> 
	{
	}
}
