/*
 * Named link to an AI property, resolved by name from a context in Initialize and null before
 * that.
 */
using System;

namespace TalviNix
{
	[Serializable]
	public class AIPropertyReference 
	{
		public string			name;
		protected IAIProperty	_property;

		public IAIProperty GetProperty ()
		{
			return _property;
		}

		public void Initialize (IAIContext context)
		{
			_property = context.GetProperty (name);
		}
	}

	public class AIPropertyReference<T> : AIPropertyReference where T : AIProperty 
	{
		public T Property {
			get {
				// An explicit cast, so a property of another type throws InvalidCastException
				// while a null property stays null.
				return (T)_property;
			}
		}
	}
}
