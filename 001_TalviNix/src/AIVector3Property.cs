/*
 * Vector3 AI property that starts from startValue, copies or compares only with other vector
 * properties, and returns to startValue on Reset.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class AIVector3Property : AIProperty 
	{
		public Vector3		startValue;
		private Vector3		_value;

		public Vector3 Value {
			get {
				return _value;
			}
			set {
				_value = value;
				// NormalValue is fixed at 0 for this type, so code that reads normal values sees
				// no difference between vectors.
				normalValue = 0f;
			}
		}

		private void Start ()
		{
			Value = startValue;
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIVector3Property property = target as AIVector3Property;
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
			AIVector3Property property = other as AIVector3Property;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIVector3PropertyReference : AIPropertyReference<AIVector3Property> 
	{
	}
}
