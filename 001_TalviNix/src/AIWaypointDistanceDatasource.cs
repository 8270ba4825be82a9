/*
 * Scores every waypoint of the agent's set by its 3D distance to a target: the range curve's value
 * at that distance, times distanceScore. Each waypoint is marked active and its score is
 * overwritten, not added to. Subclasses supply the target as an object's position or a Vector3
 * property's value; the base class returns the origin.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIWaypointScoreDistance : AIAction
    {
        [Header("Score curve")]
        public RangeCurve distanceToTarget;
        public float distanceScore = 0.0f;

        private Vector3 _delta = Vector3.zero;

        public override void Execute()
        {
            base.Execute();
            
            if (_agent.waypointSet == null) return;

            Vector3 targetPosition = _GetTargetPosition();

            for (int i = 0; i < _agent.waypointSet.waypoints.Length; ++i)
            {
                AIWaypoint wp = _agent.waypointSet.waypoints[i];

                Vector3 pos = wp.Position;

                wp.active = true;
                
                float dist = VectorMath.V3DeltaMagnitude(pos, targetPosition);
                // With distanceScore left at 0, every waypoint scores 0 whatever the curve
                // returns.
                wp.score = distanceToTarget.GetValue(dist) * distanceScore;
            }
        }

        public virtual Vector3 _GetTargetPosition()
        {
            return Vector3.zero;
        }
    }

    public class AIWaypointScoreDistanceToObject : AIWaypointScoreDistance
    {
        [Header("Target")]
        public AIObjectProperty target;

        public override Vector3 _GetTargetPosition()
        {
            // A missing property or object falls back to the world origin, so waypoints are then
            // scored by their distance to it.
            if (target && target.Value)
            {
                return target.Value.transform.position;
            }
            
            return Vector3.zero;
        }
    }
    
    public class AIWaypointScoreDistanceToPosition : AIWaypointScoreDistance
    {
        [Header("Target")]
        public AIVector3Property target;

        public override Vector3 _GetTargetPosition()
        {
            if (target != null)
            {
                return target.Value;
            }
            
            return Vector3.zero;
        }
    }
}
