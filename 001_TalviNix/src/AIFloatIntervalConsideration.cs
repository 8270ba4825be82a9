/*
 * Scores 1 whenever the float property has moved more than interval away from the value recorded
 * at the last trigger, and 0 otherwise.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIFloatIntervalConsideration : MonoBehaviour, IConsideration
    {
        public AIFloatProperty property;
        public float interval;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
        }

        /// <summary>
        /// float.MaxValue marks that no baseline exists yet, so the first call only records one.
        /// With interval 5 and baseline 10, a value of 16 scores 1 and becomes the new baseline,
        /// while 14 scores 0.
        /// </summary>
        private float _lastValue = float.MaxValue;
        public float GetUtilityScore()
        {
            if (_lastValue == float.MaxValue)
                _lastValue = property.Value;
            
            if (Mathf.Abs(property.Value - _lastValue) > interval)
            {
                _lastValue = property.Value;
                return 1.0f;
            }

            return 0.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
