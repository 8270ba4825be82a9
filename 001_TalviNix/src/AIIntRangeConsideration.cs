/*
 * Normalizes the int property between rangeMin and rangeMax before evaluating the utility curve.
 * The subtraction is done in integers, then scaled by the reciprocal from Awake, so 0 to 4 with a
 * value of 3 reads the curve at 0.75. Equal bounds always read it at 0.
 */
using UnityEngine;
using TalviNix.Utils;


namespace TalviNix
{
    public class AIIntRangeConsideration : MonoBehaviour, IConsideration
    {
        public AIIntProperty property;

        public int rangeMin;
        public int rangeMax;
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
