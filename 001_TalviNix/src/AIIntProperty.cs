/*
 * Integer AI property that starts from startValue and copies or compares only with other integer
 * properties.
 */
using System;

namespace TalviNix
{
	public class AIIntProperty : AIProperty 
	{
		public int		startValue;
		private int		_value;

		public int Value {
			get {
				return _value;
			}
			set {
				_value = value;
				// NormalValue stays 0 for any integer value; AIRangedIntProperty is the integer
				// type that produces a normalized value.
				normalValue = 0f;
			}
		}

		private void Start ()
		{
			Value = startValue;
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIIntProperty property = target as AIIntProperty;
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
			AIIntProperty property = other as AIIntProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIIntPropertyReference : AIPropertyReference<AIIntProperty> 
	{
	}
}
