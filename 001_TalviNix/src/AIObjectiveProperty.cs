/*
 * Object property that can also hold an AIObjective, showing that objective's GameObject as its
 * value and clearing itself when the board removes the objective.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class AIObjectiveProperty : AIObjectProperty 
	{
		private AIObjective		_objective;

		/// <summary>
		/// Only the setter is overridden, and setting a raw object drops any held objective.
		/// </summary>
		public override GameObject Value {
			set {
				_objective = null;
				_SetObject (value);
			}
		}

		public AIObjective Objective {
			get {
				return _objective;
			}
			set {
				// Assigning the same objective again is skipped, so the stored object is a
				// snapshot taken when the objective changes.
				if (_objective != value)
				{
					_objective = value;
					if (_objective != null)
						_SetObject (_objective.GetObject ());
					else
						_SetObject (null);
				}
			}
		}

		private void _SetObject (GameObject o)
		{
			// Writes the field directly, because the virtual Value setter would clear _objective.
			_value = o;
			normalValue = _value ? 1 : 0;
		}

		public override void Initialize (AIAgent agent)
		{
			base.Initialize (agent);
			// The base call must come first, since it stores _agent.
			_agent.Objectives.OnObjectiveRemoved += _OnObjectiveRemoved;
		}

		public override bool CopyTo (IAIProperty target)
		{
			AIObjectiveProperty property = target as AIObjectiveProperty;
			if (property)
			{
				// Copies the objective itself, not just its object, so EqualValue on the two
				// properties then matches.
				property.Objective = Objective;
				return true;
			}
			return false;
		}

		private void _OnObjectiveRemoved (AIObjective objective)
		{
			if (_objective == objective)
			{
				Objective = null;
			}
		}

		public override bool EqualValue (AIProperty other)
		{
			AIObjectiveProperty property = other as AIObjectiveProperty;
			if (property == null)
				return false;
			return property.Objective == Objective;
		}
	}

	[Serializable]
	public class AIObjectivePropertyReference : AIPropertyReference<AIObjectiveProperty> 
	{
	}
}
