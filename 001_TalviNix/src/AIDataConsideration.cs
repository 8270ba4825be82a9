/*
 * Maps the value of an AIData source through a range curve. The data source is initialized only
 * when the context is an AIAgent, because AIData.Initialize takes one; other contexts leave it
 * uninitialized.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{   
    public class AIDataConsideration : MonoBehaviour, IConsideration
    {
        public AIData data;
        
        public RangeCurve rangeCurve;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
            var agent = context as AIAgent;
            if (agent)
            {
                data.Initialize(agent);
            }
        }

        public float GetUtilityScore()
        {
            return rangeCurve.GetValue(data.GetValue());
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
