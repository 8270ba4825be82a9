/*
 * Publishes the monster's horizontal distance from its minion's spawn position on each evaluation.
 * The property reference and the minion are bound in Initialize only when the agent has an owner.
 * The distance is written only if the reference resolved to a property.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterLocationSensor : AISensor
	{
		public AIFloatPropertyReference distanceToSpawn;

		private Transform _transform;
		private BaseMinion _minion;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				distanceToSpawn.Initialize(Agent);

				_transform = Agent.transform;
				AIMonsterAgent agent = Agent as AIMonsterAgent;
				if (agent)
				{
					_minion = agent.minion;
				}
			}
		}

		public override void Evaluate ()
		{
			base.Evaluate();

			if (distanceToSpawn.Property != null)
			{
				distanceToSpawn.Property.Value = VectorMath.V3DeltaMagnitudeXZ(_transform.position, _minion.SpawnPosition);
			}
		}
	}
}
