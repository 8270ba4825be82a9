/*
 * Scores every agent waypoint by its distance to a target position, read through a range curve and
 * multiplied by distanceScore, and marks each waypoint active.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVikingScoreTargetWaypointsAction : AIAction
	{
		[Header("Target")]
		public AIVector3Property	targetPosition;

		[Header("Score curve")]
		public Utils.RangeCurve		distanceToTarget;
		public float				distanceScore;
																				Vector3 _delta = Vector3.zero;

		private HeroController			_controller;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null || _agent == null || _agent.waypointSet == null)
				return;

			for(int i = 0; i < _agent.waypointSet.waypoints.Length; i++)
			{
				AIWaypoint waypoint = _agent.waypointSet.waypoints[i];
				Vector3 waypointPos = waypoint.Position;
				waypoint.active = true;
				float distToTarget;
				distToTarget = VectorMath.V3DeltaMagnitude(waypointPos, targetPosition.Value);
				// Assigns the score rather than adding to it, replacing any earlier value.
				// AIVikingScoreWaypointsAction adjusts existing scores, so its changes only build
				// on this one when this action runs first.
				waypoint.score = distanceToTarget.GetValue(distToTarget) * distanceScore;
			}
		}
	}
}
