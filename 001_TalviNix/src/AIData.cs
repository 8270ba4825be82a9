/*
 * Base data source: Initialize remembers the agent, and GetValue yields 0 unless a subclass
 * overrides it.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIData : MonoBehaviour
    {
        protected AIAgent _agent;

        public virtual void Initialize(AIAgent agent)
        {
            _agent = agent;
        }

        public virtual float GetValue()
        {
            return 0.0f;
        }
    }
}
