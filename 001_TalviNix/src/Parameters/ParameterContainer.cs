/*
 * Keeps this component's parameter assets by key and resolves typed values from them, falling back
 * to a caller's base value; Awake must run before any AddParameter call.
 */
using System.Collections.Generic;
using UnityEngine;


namespace TalviNix.Parameters
{
	public class ParameterContainer : MonoBehaviour
	{
		public enum Operation
		{
			Value,
			Multiplier
		}

		private Dictionary<string, ParameterObject> _parameters;
		
		private void Awake()
		{
			_parameters = new Dictionary<string, ParameterObject>();
		}

		public void AddParameter(ParameterObject param)
		{
			// The first parameter added for a key is kept and later ones are ignored.
			if (!_parameters.ContainsKey(param.key))
			{
				_parameters[param.key] = param;
			}
		}

		public T GetValue<T>(string name, T baseValue = default(T))
		{
			ParameterObject value = null;

			if (_parameters.TryGetValue(name, out value))
			{
				// If the stored parameter's type argument differs from T, this gives null and
				// baseValue is returned.
				var v = value as ParameterValue<T>;

				if (v != null)
				{
					return v.GetValue(baseValue);
				}
			}

			return baseValue;
		}
	}
}
