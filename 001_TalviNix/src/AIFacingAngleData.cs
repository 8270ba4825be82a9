/*
 * Gives the angle in degrees, 0 to 180, between the agent's forward vector and the direction to
 * the target with its height removed. A target straight ahead yields 0 and one directly behind
 * yields 180.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIFacingAngleData :  AIData
    {
        [Header("Input")]
        public AIPropertyReference target;
        
        private Vector3 _v1 = Vector3.zero;

        private AIVector3Data _dataDst;
        
        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            
            target.Initialize(agent);
            
            _dataDst = AIVector3Data.Get(target, agent);
        }

        public override float GetValue()
        {
            _v1 = (_dataDst.GetValue() - _agent.Transform.position).WithY(0.0f);
            return Vector3.Angle(_agent.Transform.forward, _v1);
        }
    }
}
