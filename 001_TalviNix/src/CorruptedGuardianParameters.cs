/*
 * Designer asset, created from the editor's asset menu, holding the Corrupted Guardian's tuning on
 * top of the melee parameters. The attack script reads the wait ranges, projectile values and
 * totem timing, and each totem reads its health and heal values from its owner's copy.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "CorruptedGuardianParameters", menuName = "TalviNix/Config/Minions/CorruptedGuardianParameters")]
    public class CorruptedGuardianParameters : MeleeMinionParameters
    {
        [Header("Special Ranged Attack")]
        public float rangedAttackMinWait = 2f;
        public float rangedAttackMaxWait = 5f;
        public float rangedProjectileSpeed = 20f;
        public float rangedProjectileDamage = 10f;
        [Header("Special Stomp Attack")]
        public float stompAttackMinWait = 2f;
        public float stompAttackMaxWait = 5f;
        public float stompAttackDamage = 10f;
        [Header("Totem Healing")]
        public int totemHp = 40;
        public float totemSpawnRange = 40f;
        /// <summary>
        /// Degrees on each side of forward.
        /// </summary>
        public float totemSpawnArc = 270f;
        /// <summary>
        /// A fraction of maximum hit points, not a percent: 0.5 with 1000 maximum starts totems at
        /// 500.
        /// </summary>
        public float minTotemHpPercentage = .5f;
        public float minTotemSpawnCooldown = 7f;
        public float maxTotemSpawnCooldown = 14f;
        public float healPerTick = 20f;
        public float healTickInterval = 1f;
    }
}
