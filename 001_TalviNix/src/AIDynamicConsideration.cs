/*
 * Looks up a property by name once, at Initialize, and scores the utility curve at its normalized
 * value. A missing property is logged as an error and then scores 0 on every call, so the name
 * must match a property the context provides.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIDynamicConsideration : MonoBehaviour, IConsideration
    {
        public string propertyName;
        public AnimationCurve utilityCurve;
        public float weight = 1.0f;

        private IAIProperty _property;
        
        public void Initialize(IAIContext context)
        {
            _property = context.GetProperty(propertyName);

            if (_property == null)
            {
                Debug.LogErrorFormat("AIDynamicConsideration {0} cannot find property {1}", name, propertyName);
            }
        }

        public float GetUtilityScore()
        {
            if (_property != null)
            {
                return utilityCurve.Evaluate(_property.NormalValue);
            }

            return 0.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
