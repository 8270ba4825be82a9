/*
 * Spawns at most one module, the prefab whose index matches the position of the character's gadget
 * id in gadgetIds. For example, gadgetIds [3, 7] with gadget 7 spawn modulePrefabs[1]; an id not
 * in the list spawns nothing.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIVikingGadgetModuleSpawner : AIAgentModuleSpawner
    {
        public int[] gadgetIds;

        public override void Spawn(AIAgent agent)
        {
            int id = System.Array.IndexOf(gadgetIds, agent.playerCharacter.Description.gadgetId);
            if (id != -1)
            {
                AIAgentModule module = Instantiate(modulePrefabs[id], agent.transform).GetComponent<AIAgentModule>();
                if (module != null)
                {
                    module.AttachTo(agent);
                }
            }
        }
    }
}
