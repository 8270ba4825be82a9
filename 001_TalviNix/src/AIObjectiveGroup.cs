/*
 * Collects the objectives on an agent's board that match this group's designation and priority.
 * Once Initialize has run, the list is kept current through the board's add and remove events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace TalviNix
{
	public class AIObjectiveGroup : MonoBehaviour 
	{
		public ObjectiveDesignation	designation;
		public int 					priority;
		private List<AIObjective>	_objectives;

		public ReadOnlyCollection<AIObjective> Objectives 
		{
			get {
				return _objectives.AsReadOnly();
			}
		}

		public void Initialize (AIAgent agent)
		{
			agent.Objectives.RegisterGroup (this);
			agent.Objectives.OnObjectiveAdded += _OnObjectiveAdded;
			agent.Objectives.OnObjectiveRemoved += _OnObjectiveRemoved;
			// Reading Objectives before Initialize fails, because the list does not exist until
			// this line.
			_objectives = new List<AIObjective>();
		}

		private bool _PriorityMatch (AIObjective objective)
		{
			// Priority 0 acts as a wildcard: a group with priority 0 accepts every priority, while
			// a group with priority 2 accepts only priority-2 objectives.
			if (priority == 0)
				return true;
			else
				return priority == objective.priority;
		}

		private void _OnObjectiveAdded (AIObjective objective)
		{
			if (objective.designation == designation && _PriorityMatch(objective))
			{
				_objectives.Add (objective);
			}
		}

		private void _OnObjectiveRemoved (AIObjective objective)
		{
			if (objective.designation == designation && _PriorityMatch(objective))
			{
				_objectives.Remove (objective);
			}
		}
	}
}
