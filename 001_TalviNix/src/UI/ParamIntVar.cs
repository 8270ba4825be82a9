/*
 * Buffers edits to a SerialisedModifiableInt. Assigning a different Value stores it locally and
 * marks it dirty, and Apply writes it to the parameter only when dirty. Reset discards the edit by
 * reloading the parameter's value. Revert stages the original value, which Apply must still write.
 */
using UnityEngine;
using TalviNix.CustomParameters;

namespace TalviNix.UI
{
	public class ParamIntVar
	{
		private SerialisedModifiableInt _intParam;

		/// <summary>
		/// The -1 start value is always replaced by the constructor.
		/// </summary>
		private int _assignedValue = -1;
		public int Value
		{
			get { return _assignedValue; }
			set
			{ 
				if (_assignedValue != value)
				{ 
					_dirty = true; 
					_assignedValue = value; 
				} 
			}
		}

		private bool _dirty = false;
		public bool IsDirty { get { return _dirty; } }
		public bool FactoryDirty { get { return _intParam.IsModified; } }
		public int OriginalValue { get { return _intParam.OriginalValue; } }
		public void Reset()
		{
			_dirty = false;
			_assignedValue = _intParam.Value;
		}

		public void Revert()
		{
			Value = _intParam.OriginalValue;
		}
		public void Apply()
		{
			if (_dirty)
			{
				_intParam.Value = _assignedValue;
				_dirty = false;
			}
		}
		public ParamIntVar(SerialisedModifiableInt intParam)
		{
			_intParam = intParam;
			_assignedValue = intParam.Value;
		}
	}
}
