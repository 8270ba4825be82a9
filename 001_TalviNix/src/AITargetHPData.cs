/*
 * Supplies the hit point percentage of the objective held by the referenced property when that
 * objective is an IAITarget. It returns 0 when there is no property, no objective, or an objective
 * of another kind.
 */
using UnityEngine;

namespace TalviNix
{
    public class AITargetHPData :  AIData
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
                var target = objective.Property.Objective as IAITarget;
                if (target != null)
                {
                    return target.HitPointsPercentage();
                }
            }

            return 0.0f;
        }
    }
}
