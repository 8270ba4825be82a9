/*
 * Hazard settings asset, created from the editor menu, holding how many minions a shroom spawns, 3
 * by default, and the range between minDelaySpawn and maxDelaySpawn.
 */
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    #region Parameters
    [CreateAssetMenu(fileName = "ShroomHazardParameters", menuName = "TalviNix/Config/Hazards/ShroomHazard")]
    public class ShroomHazardParameters : HazardParameters
    {                
        public int   minionsSpawned          = 3;     // Amount around that will be spawned by this shroom
        public float minDelaySpawn           = 0.5f;
        public float maxDelaySpawn           = 1.5f;        

    }
    #endregion
}
