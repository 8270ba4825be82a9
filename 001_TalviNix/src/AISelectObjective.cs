/*
 * Picks one objective from a group by index, at random, or as the nearest on the XZ plane, and
 * stores it in an objective property. When no objective is found, the property keeps its previous
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class AISelectObjective : AIAction
	{
		public enum Method { Index, Random, Closest }

		public AIObjectiveGroup sourceGroup;
		public AIObjectiveProperty destination;
		public Method method;
		public int index;

		private List<AIObjective> _objectives;

		public override void Begin()
		{
			base.Begin();
		}

		public override void Execute()
		{
			base.Execute();

			AIObjective objective = null;

			switch(method)
			{
				case Method.Index:
					if(index >= 0 && index < sourceGroup.Objectives.Count)
						objective = sourceGroup.Objectives[index];
					break;

				case Method.Random:
					// Skips an empty group, since Range(0, 0) returns 0 and index 0 does not
					// exist.
					if(sourceGroup.Objectives.Count > 0)
						objective = sourceGroup.Objectives[Random.Range(0, sourceGroup.Objectives.Count)];
					break;

				case Method.Closest:
					objective = _GetClosestObjective();
					break;
			}

			if(objective != null)
				destination.Objective = objective;
		}

		private AIObjective _GetClosestObjective()
		{
			Vector3 agentPosition = _agent.transform.position;
			if(_objectives == null)
				_objectives = new List<AIObjective>();
			_objectives.Clear();
			_objectives.AddRange(sourceGroup.Objectives);
			// Sorts a reused copy of the group by flat distance to the agent, nearest first.
			// Objectives at 5, 2 and 8 units put the one at 2 first, and an empty group returns
			// null.
			_objectives.Sort((x, y) => VectorMath.V3DeltaMagnitudeXZ(x.GetPosition(), agentPosition).CompareTo(VectorMath.V3DeltaMagnitudeXZ(y.GetPosition(), agentPosition)));
			if(_objectives.Count > 0) return _objectives[0];
			return null;
		}
	}
}
