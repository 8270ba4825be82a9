/*
 * Buffers edits to a SerialisedModifiableBool. Setting a different Value stores it locally and
 * marks it dirty, and Apply writes it only when dirty. Reset drops the edit by reloading the
 * flag's value. Revert stages the flag's original value, which still needs Apply. FactoryDirty
 * reports the flag's own IsModified.
 */
using UnityEngine;
using TalviNix.CustomParameters; 

namespace TalviNix.UI
{
	public class MapFlagSingleVar
	{
		private SerialisedModifiableBool _mapFlag;

		private bool _owned;

		private bool _assignedValue;
		public bool Value
		{ 
			get { return _assignedValue; } 
			set { if (_assignedValue != value)
				{
					_dirty = true;
					_assignedValue = value;
				}
			}
		}

		private bool _dirty;
		public bool FactoryDirty { get { return _mapFlag.IsModified; } }

		public bool IsDirty { get { return _dirty; } }

		public void Reset()
		{
			_dirty = false;
			_assignedValue = _mapFlag.Value;
		}

		public void Revert()
		{
			Value = _mapFlag.OriginalValue;
		}

		public void Apply()
		{
			if (_dirty)
			{
				_mapFlag.Value = _assignedValue;
				_dirty = false;
			}
		}
		public MapFlagSingleVar(SerialisedModifiableBool flagParam)
		{
			_mapFlag = flagParam;
			_assignedValue = flagParam.Value;

		}
	}
}
