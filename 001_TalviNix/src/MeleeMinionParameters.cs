/*
 * A configuration asset holding melee-only settings: shield rules, the wait before attacking, the
 * swing turn speed and the retarget interval.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "MeleeMinionParameters", menuName = "TalviNix/Config/Minions/MeleeMinion")]
    public class MeleeMinionParameters : MinionParameters
    {
        public bool targetShieldedVikings;
        public bool breakShields;
        [Header("Targeting Parameters")]
        public float attackWaitTime = 0.2f;
        public float attackAngularSpeed = 30f;
        public float refreshTargetAfter = 5f;
    }
}
