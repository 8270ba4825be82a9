/*
 * Reads threat data from the agent's current objective. When the objective implements IAIThreat,
 * it publishes whether the threat is active and this object's distance to its damage telegraph.
 * Otherwise both outputs reset to false and float.MaxValue.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIObjectiveThreatSensor : AISensor
	{
	    [Header("Properties")]
	    public AIObjectivePropertyReference objective;
	    public AIBoolProperty threatActive;
        public AIFloatProperty distanceToDamage;

        private Transform _transform;

        public override void Initialize()
        {
            base.Initialize();
            objective.Initialize(Agent);

            _transform = transform;

        }

        public override void Evaluate()
        {
            base.Evaluate();

            // Starts true so every path without a threat objective falls through to the reset
            // below.
            bool resetThreat = true;
            if (objective.Property != null && objective.Property.Objective != null)
            {
                var threat = objective.Property.Objective as IAIThreat;
                if (threat != null)
                {
                    threatActive.Value = threat.IsActive();
                    distanceToDamage.Value = threat.GetDistanceToDamageTelegraph(_transform.position);
                    resetThreat = false;
                }
            }

            if (resetThreat)
            {
                threatActive.Value = false;
                distanceToDamage.Value = float.MaxValue;
            }
        }
	}
}
