/*
 * Holds the designation and priority for new objectives; AddEntity does nothing unless a subclass
 * overrides it.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIAddEntityObjective : MonoBehaviour
    {
        public ObjectiveDesignation designation;
        public int priority;

        public virtual void AddEntity(AIAgent agent, Entity entity)
        {
        }
    }
}
