/*
 * Boolean AI property that starts from startValue and mirrors its value into the shared normal
 * value as 1 or 0.
 */
using System;

namespace TalviNix
{
	public class AIBoolProperty : AIProperty 
	{
		public bool		startValue;
		private bool	_value;

		public bool Value {
			get {
				return _value;
			}
			set {
				_value = value;
				normalValue = _value ? 1 : 0;
			}
		}

		private void Start ()
		{
			// Start goes through Reset, so the normal value is set along with the initial value.
			Reset ();
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIBoolProperty property = target as AIBoolProperty;
			if (property)
			{
				property.Value = Value;
				return true;
			}
			// A target of any other property type is left untouched and reported as not copied.
			return false;
		}

		public override void Reset ()
		{
			Value = startValue;
		}

		public override bool EqualValue (AIProperty other)
		{
			AIBoolProperty property = other as AIBoolProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIBoolPropertyReference : AIPropertyReference<AIBoolProperty> 
	{
	}
}
