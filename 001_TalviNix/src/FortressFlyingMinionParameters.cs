/*
 * Flying-minion settings on top of the base minion parameters, including the heal per consumed
 * minion and the retargeting interval.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "FortressFlyingMinionParameters", menuName = "TalviNix/Config/Minions/FortressFlyingMinion")]
    public class FortressFlyingMinionParameters : MinionParameters
    {
        public float aliveTime = 29f;

        /// <summary>
        /// Added to the boss's hit points for each granted consume.
        /// </summary>
        [Header("Healing")]
        public float healPerChew = 300.0f;

        /// <summary>
        /// Seconds of targeting pause, also used as the wall re-roll period.
        /// </summary>
        [Header("Chasing")]
        public float refreshMinionInterval = 2.0f;
    }
}
