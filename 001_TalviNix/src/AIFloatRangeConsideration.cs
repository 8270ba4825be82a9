/*
 * Normalizes the float property between rangeMin and rangeMax before evaluating the utility curve:
 * with 10 to 30, a value of 20 reads the curve at 0.5. Awake computes the reciprocal once; equal
 * bounds leave it 0, so the curve is always read at 0.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIFloatRangeConsideration : MonoBehaviour, IConsideration
    {
        public AIFloatProperty property;

        public float rangeMin;
        public float rangeMax;
        public AnimationCurve utilityCurve;
        public float weight = 1.0f;

        private float _invRange;
        
        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            return utilityCurve.Evaluate((property.Value - rangeMin) * _invRange);
        }

        private void Awake()
        {
            if (rangeMin != rangeMax)
            {
                _invRange = 1.0f / (rangeMax - rangeMin);
            }
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
