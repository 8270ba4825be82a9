/*
 * Underground minion config asset. It holds a minimum spawn distance, spit attack timing, damage,
 * rage and velocity, and the distance, damage, velocity, rage and delay of a synergy attack.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu( fileName = "FortressUndergroundMinionParams", menuName = "TalviNix/Config/Minions/FortressUndergroundMinion")]
    public class FortressUndergroundMinionParameters : MinionParameters
    {
        public float minSpawnDistance = 10f;
        [Header("Spitting Attack")]
        public float startSpitWaitTime = 1.0f;
        public float spitInterval = 0.85f;
        public float spitDamage = 100;
        public float spitRage = 20;
        public float spitVelocity = 100;
        [Header("Synergy Attack")]
        public float synergyMinDistance = 2f;
        public float synergyDamage = 100;
        public float synergyVelocity = 300;
        public float synergyRage = 20;
        public float synergyDelay = 0.2f;
    }
}
