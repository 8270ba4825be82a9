/*
 * Runs the reasoner's decisions once per waypoint in the agent's set, writing each waypoint's
 * position into scanPosition for considerations to read.
 */
namespace TalviNix
{
    public class AIWaypointSetReasoner : AIReasoner
    {
        public int filterScore = -1;
        public bool setScore = true;
        public AIVector3Property scanPosition;

        public override void Think()
        {
            _Reset();

            //Evaluate waypoints
            for (int i = 0; i < _agent.waypointSet.waypoints.Length; i++)
            {
                // With setScore, the appraisal is reset for each waypoint, so each waypoint adds
                // only its own best score. The final appraisal then covers only the last waypoint
                // and is empty if that one is filtered out. Without setScore, the best across all
                // waypoints is kept.
                if (setScore)
                {
                    _Reset();
                }

                var waypoint = _agent.waypointSet.waypoints[i];
                // A negative filterScore disables filtering; otherwise only waypoints whose
                // rangeScore equals it are scored.
                if (filterScore >= 0 && filterScore != waypoint.rangeScore)
                {
                    continue;
                }

                scanPosition.Value = waypoint.Position;
                _Evaluate();
                if (setScore)
                {
                    waypoint.active = true;
                    waypoint.score += _appraisal.score;
                }
            }

            _Select();
        }
    }
}
