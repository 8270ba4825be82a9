/*
 * Instantiates each module prefab under the agent and attaches its AIAgentModule;
 * AIAgent.Initialize calls this.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIAgentModuleSpawner : MonoBehaviour
    {
        public bool validateBehaviours;
        public GameObject[] modulePrefabs;

        public virtual void Spawn(AIAgent agent)
        {
            for (int i = 0; i < modulePrefabs.Length; i++)
            {
                if (validateBehaviours)
                {
                    var config = modulePrefabs[i].GetComponent<AIAgentModule>();
                    // With validation on, a module is skipped only when it names a behaviour the
                    // agent has not activated; modules without a behaviour still spawn.
                    if (config.behaviour != null && !agent.HasActiveBehaviour(config.behaviour))
                    {
                        continue;
                    }
                }


                AIAgentModule module = Instantiate(modulePrefabs[i], agent.transform).GetComponent<AIAgentModule>();
                if (module != null)
                {
                    module.AttachTo(agent);
                }
            }
        }
    }
}
