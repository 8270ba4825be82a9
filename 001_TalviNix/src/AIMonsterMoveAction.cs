/*
 * Drives a monster minion's navigation agent toward the agent's first waypoint. The destination is
 * set again on every Execute, so a waypoint that moves is followed, and End stops the agent and
 * clears its path.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterMoveAction : AIAction
	{
		public float biasAngle;

		private Minion _minion;
		private AIWaypoint _monsterWaypoint;
		private float _angle;
		private bool _applyBias;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);

			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
			{
				_minion = monster.minion;
				_monsterWaypoint = _agent.waypointSet.waypoints[0];
				if(biasAngle != 0)
				{
					// The angle is chosen once per Initialize, so each action keeps the same veer;
					// a biasAngle of 30 gives a fixed angle between -30 and 30 degrees.
					_angle = Random.Range(-biasAngle, biasAngle);
					_applyBias = true;
				}
			}
		}

		public override void Begin()
		{
			base.Begin();
			_minion.MovementState = true;
			_minion.NavAgent.enabled = true;
			_minion.NavAgent.isStopped = false;
			_minion.NavAgent.updateRotation = true;
		}

		public override void Execute()
		{
			base.Execute();
			_minion.NavAgent.SetDestination(_monsterWaypoint.Position);
			// Only on the last leg of the path, where the steering target lies within 0.1 of the
			// waypoint on XZ, is the desired velocity rotated about Y by that angle.
			if(_applyBias && _minion.NavAgent.hasPath && VectorMath.V3DeltaMagnitudeXZ(_minion.NavAgent.steeringTarget, _monsterWaypoint.Position) < 0.1f)
			{
				Vector3 velocity = _minion.NavAgent.desiredVelocity;
				if(velocity.magnitude != 0f)
				{
					_minion.NavAgent.velocity = Quaternion.Euler(0, _angle, 0) * velocity;
				}
			}
		}

		public override void End()
		{
			base.End();
			_minion.MovementState = false;
			_minion.NavAgent.isStopped = true;
			_minion.NavAgent.ResetPath();
		}
	}
}
