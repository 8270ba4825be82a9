/*
 * Ranged minion tuning asset. The projectile values set the arc, fire rate, aim spread, collider
 * size and flak area used by FortressRangedMinionAttack. The navigation values set the stopping
 * distance and the random reposition window.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu( fileName = "FortressRangedMinion", menuName = "TalviNix/Config/Minions/FortressRangedMinion")]
    public class FortressRangedMinionParameters : MinionParameters
    {
        [Header("Projectile")]
        public float projectileSpeed;
        public float projectileHeight;
        /// <summary>
        /// Minimum seconds between shots, compared against Time.time.
        /// </summary>
        public float projectileFireInterval;
        public int projectileRage;
        public float projectileSpread;
        public float projectileRadius;
        public float projectileFlakRadius;
        public float projectileFlakTime;

        [Header("Navigation")]
        public float stopDistance = 5f;
        public float minRepositionTime = 10f;
        public float maxRepositionTime = 15f;

        /// <summary>
        /// Read by FortressRangedMinion.ReadyToMorph.
        /// </summary>
        [Header("Upgrades")]
        public float morphTime = 10f;
    }
}
