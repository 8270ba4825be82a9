/*
 * Tuning for the Frost Guardian's defend action: where totems spawn, how many may exist, and the
 * health and heal values copied onto each totem when it spawns.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "FrostGuardDefendParameters", menuName = "TalviNix/Config/Minions/FrostGuardDefendParameters")]
    public class FrostGuardDefendParameters : MinionAttackParameters
    {
        public float totemSpawnArc = 60f;
        public float totemSpawnRange = 60f;
        public int maxTotems = 3;
        public float healTotemHp = 100f;
        public float healTickInterval = 10f;
        public float healTickAmount = 200f;
    }
}
