/*
 * Bundle of decisions, reasoners, sensors and an optional waypoint set that a spawner instantiates
 * and merges into an agent through AttachTo. behaviour ties the module to a config that validating
 * spawners check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AIAgentModule : MonoBehaviour
    {
        public AIModuleBehaviourConfig behaviour;

        [HideInInspector] public List<AIDecision> decisions;
        [HideInInspector] public List<AIReasoner> reasoners;
        [HideInInspector] public List<AISensor> sensors;
        public AIWaypointSet waypoints;

        public void AttachTo(AIAgent agent)
        {
            if (decisions != null && decisions.Count > 0)
            {
                agent.decisions.AddRange(decisions);
            }

            if (reasoners != null && reasoners.Count > 0)
            {
                agent.reasoners.AddRange(reasoners);
            }

            if (sensors != null && sensors.Count > 0)
            {
                agent.sensors.AddRange(sensors);
            }

            // A module with waypoints replaces the agent's waypoint set, so the last attached
            // module that has one wins.
            if (waypoints != null)
            {
                agent.waypointSet = waypoints;
            }
        }
    }
}
