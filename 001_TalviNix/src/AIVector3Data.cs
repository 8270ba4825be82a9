/*
 * Chooses how to read a position from a property reference. It uses the agent's own position when
 * the reference resolved to nothing, a vector property's value, or the position of an objective
 * property's object.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVector3Data 
	{
		public static AIVector3Data Get (AIPropertyReference pRef, AIAgent agent)
		{
			AIVector3Data data = null;
			if (pRef.GetProperty () == null)
			{
				data = new AIVector3AgentPos { agent = agent };
				return data;
			}

			AIVector3Property vectorProperty = pRef.GetProperty () as AIVector3Property;
			if (vectorProperty != null)
			{
				data = new AIVector3Pos { prop = vectorProperty };
				return data;
			}

			AIObjectiveProperty objectiveProperty = pRef.GetProperty () as AIObjectiveProperty;
			if (objectiveProperty != null)
			{
				data = new AIVector3ObjectivePos { objective = objectiveProperty };
				return data;
			}
			// Any other property type yields null, so callers must check the result.
			return data;
		}

		public virtual Vector3 GetValue ()
		{
			return Vector3.zero;
		}
	}

	public class AIVector3AgentPos : AIVector3Data 
	{
		public AIAgent	agent;

		public override Vector3 GetValue ()
		{
			return agent.transform.position;
		}
	}

	public class AIVector3Pos : AIVector3Data 
	{
		public AIVector3Property	prop;

		public override Vector3 GetValue ()
		{
			return prop.Value;
		}
	}

	public class AIVector3ObjectivePos : AIVector3Data 
	{
		public AIObjectiveProperty	objective;

		public override Vector3 GetValue ()
		{
			// Returns the zero vector when the objective property holds no object.
			if (objective.Value)
				return objective.Value.transform.position;
			return Vector3.zero;
		}
	}
}
