/*
 * Wraps a value of type T and calls OnValueChanged after every assignment through Value, even when
 * the value is unchanged.
 */
using System;

namespace TalviNix.Serialization
{
	public class SettingsValue<T>
	{
		private T _value;

		public T Value
		{
			get
			{
				return _value;
			}

			set
			{
				_value = value;

				if (OnValueChanged != null)
				{
					OnValueChanged();
				}
			}
		}

		public Action OnValueChanged;
	}
}
