/*
 * Adds an objective for each player whose collider the proximity sensor detects. It uses the
 * AIAddPlayerObjective component that Start finds on the same object.
 */
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class AIProximityPlayerSensor : AIProximitySensor
	{
        public ObjectiveDesignation designation;
        public int priority;

        private AIAddPlayerObjective _addObjective;

        protected override void Start()
        {
            base.Start();
            _addObjective = GetComponent<AIAddPlayerObjective>();
        }

        protected override void _ColliderDetected(Collider c)
        {
            PlayerCollision collision = c.GetComponent<PlayerCollision>();
            if (collision != null)
            {
                // Only add if the objective doesn't already exist
                if (Agent.Objectives.GetObjective(collision.owner.gameObject) == null && _addObjective != null)
                {
                    // Objectives are keyed by the owner's GameObject, so a player who is detected
                    // again is not added twice.
                    _addObjective.AddEntity(Agent, collision.owner);
                }
            }
        }
	}
}
