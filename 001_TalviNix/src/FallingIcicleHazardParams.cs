/*
 * Tunable asset for the falling-icicle hazard. It sets salvo timing and shard count for the
 * spawner. It also sets the shard damage flags and delays, and the sink cleanup timing. Impact
 * damage comes from the inherited damage field.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "FallingIcicleHazardParams", menuName = "TalviNix/Config/Hazards/Falling Icicle")]
    public class FallingIcicleHazardParams : HazardParameters
    {
        [Header("Hazard Params")]
        public int totalShardsCount = 5;
        public int salvoShardCount = 2;
        public float minSalvoDelay = 1.4f;
        public float maxSalvoDelay = 2.0f;
        public float interSalvoDelay = 0.5f;
        
        [Header("Shard params")]
        public float fallDelay = 2.0f;
        public float shatterDamage = 100f;
        public bool shatterThrow = true;
        public bool shatterShieldBreak = false;
        public bool impactThrow = false;
        public bool impactShieldBreak = true;
        public float shatterDelay = 0.5f;
        public float shatterTime = 0.5f;

        [Header("Cleanup")]
        public float sinkDelay = 2.0f;
        public float sinkTime = 1.0f;
    }
}
