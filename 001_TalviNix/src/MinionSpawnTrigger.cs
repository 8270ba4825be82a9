/*
 * Trigger volume that, when a collider with the configured tag enters, activates every assigned
 * spawner with no activating player, skipping null entries.
 */
using UnityEngine;

namespace TalviNix
{
    public class MinionSpawnTrigger : MonoBehaviour
    {
        public MinionSpawner[] spawners;
        public string triggerTag; // Player tag
        
        void OnTriggerEnter(Collider other)
        {
            // Nothing happens when the spawner list is null or empty.
            if (spawners == null || spawners.Length == 0)
            {
                return;
            }

            if (other != null && other.CompareTag(triggerTag))
            {
                for (int i = 0; i < spawners.Length; i++)
                {
                    if (spawners[i] != null)
                    {
                        spawners[i].Activate(null);
                    }
                }
            }
        }
    }
}
