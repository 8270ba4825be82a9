/*
 * Scores 1 or 0 by comparing the float property with threshold, inclusively in both directions.
 * With greater set, values at or above the threshold score 1; otherwise values at or below it
 * score 1.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIFloatThresholdConsideration : MonoBehaviour, IConsideration
    {
        public AIFloatProperty property;

        public float threshold;
        public bool greater;
        public float weight = 1.0f;

        
        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            if (greater)
                return property.Value >= threshold ? 1.0f : 0.0f;

            return property.Value <= threshold ? 1.0f : 0.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
