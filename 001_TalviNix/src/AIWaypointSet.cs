/*
 * Holds the waypoints that an agent's sensors and reasoners score; Clear, called at the start of
 * each agent update, resets every waypoint's active flag and score.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIWaypointSet : MonoBehaviour
    {
        public AIWaypoint[] waypoints;

        public void Clear()
        {
            if (waypoints != null)
            {
                for (int i = 0; i < waypoints.Length; i++)
                {
                    var wp = waypoints[i];
                    wp.active = false;
                    wp.score = 0.0f;
                }
            }
        }
    }
}
