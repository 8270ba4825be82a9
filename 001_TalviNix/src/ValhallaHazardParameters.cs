/*
 * Settings asset for the Valhalla hazard: the spawner's ramp-up and ramp-down times, the delay
 * before a minion appears, and whether the spawn blast throws heroes.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ValhallaHazard", menuName = "TalviNix/Config/Hazards/ValhallaHazard")]
    public class ValhallaHazardParameters : HazardParameters
    {
        [Header("Spawner Settings")]
        public float spawnerActivationTime = 5f;
        public float spawnerDeactivationTime = 3f;

        [Header("Spawn Settings")]
        public float spawnDelay = 2f;

        public bool spawnMegaDamage = true;
    }
}
