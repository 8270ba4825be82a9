/*
 * Feeds the priority of the objective held by the property into a range curve. With no property,
 * or no objective in it, the curve is read at priority 0.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIObjectivePriorityConsideration : MonoBehaviour, IConsideration
    {
        public AIObjectiveProperty property;
        public RangeCurve utilityCurve;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            int priority = 0;
            if (property && property.Objective != null)
                priority = property.Objective.priority;

            return utilityCurve.GetValue(priority);
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
