/*
 * Initializes the property reference with the context and resolves the property once. Each score
 * then reads the range curve at the property's normalized value, or is 0 when the reference
 * resolved to nothing.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIPropertyConsideration : MonoBehaviour, IConsideration
    {
        public AIPropertyReference property;
        public RangeCurve utilityCurve;
        public float weight = 1.0f;

        private IAIProperty _prop;
        
        public void Initialize(IAIContext context)
        {
            property.Initialize(context);

            _prop = property.GetProperty();
        }

        public float GetUtilityScore()
        {
            if (_prop != null)
            {
                return utilityCurve.GetValue(_prop.NormalValue);
            }

                return 0.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
