using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIDistanceConsideration : MonoBehaviour, IConsideration
    {
        public AIProperty source;
        public AIProperty target;
        
        public string sourceName;
        public string targetName;
        
        public RangeCurve rangeCurve;
        public float weight = 1.0f;
        public bool useCurveDefault = false;

        private Transform _transform;
        Vector3 _v1, _v2;

        public void Initialize(IAIContext context)
        {
            var agent = context as AIAgent;
            if (agent)
            {
                _transform = agent.transform;

                // A name that finds nothing, or finds a property that is not an AIProperty, leaves
                // the field null, which _GetPosition then reads as the agent's own position.
                if (sourceName != "")
                {
                    source = agent.GetProperty(sourceName) as AIProperty;
                }
                
                if (targetName != "")
                {
                    target = agent.GetProperty(targetName) as AIProperty;
                }
            }
        }

        public float GetUtilityScore()
        {
            if (_GetPosition(source, out _v1) == false || _GetPosition(target, out _v2) == false)
            {
                // An endpoint can fail to resolve, for example an object property whose object is
                // missing. In that case the curve's value at distance 0 is used only when
                // useCurveDefault is set; otherwise the score is 0.
                if (useCurveDefault)
                    return rangeCurve.GetValue(0.0f);

                return 0.0f;
            }
            
            return rangeCurve.GetValue(VectorMath.V3DeltaMagnitude(_v1, _v2));
        }

        bool _GetPosition(AIProperty property, out Vector3 pos)
        {
            pos = Vector3.zero;
            
            if (property == null)
            {
                pos = _transform.position;
                return true;
            }
            
            var posProperty = property as AIVector3Property;
            if (posProperty)
            {
                pos = posProperty.Value;
                return true;
            }
            
            var objProperty = property as AIObjectProperty;
            if (objProperty && objProperty.Value)
            {
                pos = objProperty.Value.transform.position;
                return true;
            }

            return false;
        }
        
        public float GetWeight()
        {
            return weight;
        }
    }
}
