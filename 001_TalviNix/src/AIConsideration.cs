/*
 * Scores by evaluating the utility curve at the property's normalized value, so the curve's
 * horizontal axis spans that normalized range; the weight is returned as configured.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    [System.Serializable]
    public class AIConsideration : IConsideration
    {
        public AIProperty property;
        public AnimationCurve utilityCurve;
        public float weight = 1.0f;

        protected AIAgent _agent;
        
        public void Initialize(IAIContext context)
        {
            _agent = context as AIAgent;
        }

        public float GetUtilityScore()
        {
            return utilityCurve.Evaluate(property.NormalValue);
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
