/*
 * Each Execute moves one of the agent's waypoints to a random location supplied by the monster's
 * spawner.
 */
using UnityEngine;

namespace TalviNix
{
	public class AISetRandomWaypoint : AIAction
	{
		public int waypointIndex;

		private Minion _minion;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
				_minion = monster.minion;
		}

		public override void Execute()
		{
			base.Execute();
			Quaternion dir;
			Vector3 pos;
			// The rotation that comes back with the location is not used.
			_minion.spawner.GetRandomLocation(out pos, out dir);
			_agent.waypointSet.waypoints[waypointIndex].Position = pos;
		}
	}
}
