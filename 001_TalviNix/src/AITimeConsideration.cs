/*
 * Scores the seconds elapsed since the timestamp in the float property, normalized between
 * rangeMin and rangeMax. A stamp of 10 read at time 15 with a range of 0 to 10 evaluates the curve
 * at 0.5. Equal bounds leave the reciprocal 0.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AITimeConsideration : MonoBehaviour, IConsideration
    {
        public AIFloatProperty timeProperty;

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
            float diff = Time.time - timeProperty.Value;
            return utilityCurve.Evaluate((diff - rangeMin) * _invRange);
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
