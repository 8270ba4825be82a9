/*
 * Scores 1 or 0 from an inclusive comparison of the int property with threshold. With greater set,
 * a value equal to threshold still scores 1, and the same holds in the other direction.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIIntThresholdConsideration : MonoBehaviour, IConsideration
    {
        public AIIntProperty property;

        public int threshold;
        public bool greater;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            if (greater)
                return property.Value < threshold ? 0.0f : 1.0f;

            return property.Value > threshold ? 0.0f : 1.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
