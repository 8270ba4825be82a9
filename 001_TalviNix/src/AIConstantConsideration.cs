/*
 * Returns the fixed score and weight set in the inspector and ignores the context, so the score
 * never changes between calls.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIConstantConsideration : MonoBehaviour, IConsideration
    {
        public float score;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            return score;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
