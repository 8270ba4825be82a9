/*
 * Scores the number of objectives in a group through a range curve. A group set in the inspector
 * takes precedence. Otherwise Initialize looks it up on the agent by groupName, and a name that
 * was never registered leaves it null.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIObjectiveCountConsideration : MonoBehaviour, IConsideration
    {
        public AIObjectiveGroup group;
        public string groupName;
        public RangeCurve utilityCurve;
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
            if (group == null && !string.IsNullOrEmpty(groupName))
            {
                var agent = context as AIAgent;
                if (agent)
                {
                    group = agent.Objectives.GetGroup(groupName);
                }
            }
        }

        public float GetUtilityScore()
        {
            return utilityCurve.GetValue(group.Objectives.Count);
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
