/*
 * Agent bound to a Minion. On Awake it gives its waypoint set a single newly created waypoint
 * object and uses the minion as Owner. It stops the AI when the minion dies and destroys the first
 * waypoint's object when the agent itself is destroyed.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIMonsterAgent : AIAgent
    {
        public Minion minion;

        protected override void Awake()
        {
            base.Awake();

            var go = new GameObject("MonsterWaypoint");

            var waypoint = go.AddComponent<AIWaypoint>();
            waypointSet.waypoints = new AIWaypoint[] { waypoint };

            Owner = minion.gameObject;

            minion.OnStateChanged += _OnMinionStateChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(waypointSet.waypoints[0].gameObject);
        }

        private void _OnMinionStateChanged(Actor actor, Actor.States state)
        {
            if (state == Actor.States.Dead)
            {
                Stop();
            }
        }
    }
}
