/*
 * Scores how far the agent is turned away from a target: the angle in degrees between its forward
 * vector and the flattened direction to the target goes into a range curve. Initialize can look
 * the target up by name on the agent.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIFacingConsideration : MonoBehaviour, IConsideration
    {
        public AIProperty target;
        public string targetName;        
        public RangeCurve rangeCurve;
        public float weight = 1.0f;
        
        private Transform _transform;
        private Vector3 _v1;

        public void Initialize(IAIContext context)
        {
            var agent = context as AIAgent;
            if (agent)
            {
                _transform = agent.transform;
                
                if (targetName != "")
                {
                    target = agent.GetProperty(targetName) as AIProperty;
                }
            }
        }

        public float GetUtilityScore()
        {
            // A missing target, a property of another type, or an object property without an
            // object all score 0 here; none of them falls back to the agent's own position.
            if (_GetPosition(target, out _v1) == false)
            {
                return 0.0f;
            }
            
            // Removing the height stops a target above or below the agent from adding to the
            // angle; the forward vector itself is not flattened.
            _v1 = (_v1 - _transform.position).WithY(0.0f);
            float angle = Vector3.Angle(_transform.forward, _v1);

            return rangeCurve.GetValue(angle);
        }

        bool _GetPosition(AIProperty property, out Vector3 pos)
        {
            pos = Vector3.zero;
            
            if (property == null)
            {
                return false;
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
