/*
 * Supplies the 3D distance between two referenced positions. Initialize must set up both property
 * references before AIVector3Data.Get turns them into readers. GetValue samples those readers on
 * each call, so it is only valid after Initialize.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIDistanceData :  AIData
    {
        [Header("Input")]
        public AIPropertyReference positionSrc;
        public AIPropertyReference positionDst;
        
        private AIVector3Data _dataSrc;
        private AIVector3Data _dataDst;
        
        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            
            positionSrc.Initialize(agent);
            positionDst.Initialize(agent);

            _dataSrc = AIVector3Data.Get(positionSrc, agent);
            _dataDst = AIVector3Data.Get(positionDst, agent);
            
        }

        public override float GetValue()
        {
            return VectorMath.V3DeltaMagnitude(_dataSrc.GetValue(), _dataDst.GetValue());
        }
    }
}
