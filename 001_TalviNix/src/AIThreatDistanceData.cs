/*
 * Supplies the distance from a referenced position to the damage telegraph of the referenced
 * threat objective. Initialize prepares both references and resolves the position reader. Without
 * a threat the result is float.MaxValue, so distance curves read it as being as far away as
 * possible rather than as 0.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIThreatDistanceData :  AIData
    {
        [Header("Input")]
        public AIPropertyReference positionSource;
        public AIObjectivePropertyReference objective;
        
        private AIVector3Data _data;
        
        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            
            positionSource.Initialize(agent);
            objective.Initialize(agent);

            _data = AIVector3Data.Get(positionSource, agent);
        }

        public override float GetValue()
        {
            if (objective.Property != null && objective.Property.Objective != null)
            {
                var threat = objective.Property.Objective as IAIThreat;
                if (threat != null)
                {
                    return threat.GetDistanceToDamageTelegraph(_data.GetValue());
                }
            }
            
            return float.MaxValue;
        }
    }
}
