/*
 * AI property holding a GameObject reference; it starts cleared, and its NormalValue is 1 while an
 * object is set and 0 otherwise.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class AIObjectProperty : AIProperty 
	{
		protected GameObject	_value;

		public virtual GameObject Value {
			get {
				return _value;
			}
			set {
				_value = value;
				// This uses Unity's object truth test, so a destroyed object assigned here counts
				// as 0. Later destruction of the object does not update the normal value.
				normalValue = _value ? 1 : 0;
			}
		}

		private void Start ()
		{
			Value = null;
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIObjectProperty property = target as AIObjectProperty;
			if (property)
			{
				property.Value = Value;
				return true;
			}
			return false;
		}

		public override bool EqualValue (AIProperty other)
		{
			AIObjectProperty property = other as AIObjectProperty;
			if (property == null)
				return false;
			return property.Value == Value;
		}
	}

	[Serializable]
	public class AIObjectPropertyReference : AIPropertyReference<AIObjectProperty> 
	{
	}
}
