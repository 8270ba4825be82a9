/*
 * Each Execute moves the agent's waypoint at waypointIndex to the position of the objective held
 * in the property.
 */
namespace TalviNix
{
	public class AISetObjectiveWaypoint : AIAction
	{
		public AIObjectiveProperty property;
		public int waypointIndex;

		public override void Execute()
		{
			base.Execute();
			if(property && property.Objective != null)
				_agent.waypointSet.waypoints[waypointIndex].Position = property.Objective.GetPosition();
		}
	}
}
