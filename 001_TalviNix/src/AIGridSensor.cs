/*
 * Base for sensors that score waypoints of an assigned grid; by default it scores every waypoint 0
 * and initializes nothing.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIGridSensor : MonoBehaviour 
	{
		public AIWaypointGrid	Grid { get; set; }

        // evaluate score of the waypoint
		public virtual float Evaluate (AIWaypoint waypoint)
		{
			return 0f;
		}

		public virtual void Initialize ()
		{
		}
	}
}
