/*
 * Supplies 1 when the referenced objective is an IAIThreat that reports itself active, and 0 when
 * it is inactive, missing or not a threat. The reference must be initialized with the agent first.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIThreatActiveData :  AIData
    {
        [Header("Input")]
        public AIObjectivePropertyReference objective;
        
        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            
            objective.Initialize(agent);
        }

        public override float GetValue()
        {
            if (objective.Property != null && objective.Property.Objective != null)
            {
                var threat = objective.Property.Objective as IAIThreat;
                if (threat != null)
                {
                    return threat.IsActive() ? 1.0f : 0.0f;
                }
            }

            return 0.0f;
        }
    }
}
