using TalviNix.Types;
using UnityEngine;

namespace TalviNix
{
    //----------------------------------------------------------------------------------------------
    [CreateAssetMenu(fileName = "TurretMinionParameters", menuName = "TalviNix/Config/Minions/TurretMinionParameters")]
    public class TurretMinionParameters : MinionParameters
    {
        [HeaderAttribute("Attack")]
        public float bulletSpeed = 12;
        /// <summary>
        /// Divided by the movement speed multiplier at start-up.
        /// </summary>
        public float setupTime = 2;         // time that the turret takes to setup itself: start moving, aiming the direction, getting alert...
        /// <summary>
        /// Measured in degrees, on the horizontal plane only.
        /// </summary>
        public float maxAngleDeviation = 5; // shoots when deviation is below this angle

        public float maxTargetingRange = 100;    // [m] maximum range 
        [HeaderAttribute("Ranges")]
        public float minTargetingRange;    // [m] minimum range allowed to fire
        [FloatRange(0, 50)]
        public RangedFloat ballisticHeight;
        [Utils.EnumFlags]
         [HeaderAttribute("Targeting")]
        public TargetAffiliation enemyAffiliation = 0;
        /// <summary>
        /// A value of zero or less disables power loss and self-destruct entirely.
        /// </summary>
        public float powerLossRange = 50;
        /// <summary>
        /// Counted in attack-duration steps while the turret is unpowered.
        /// </summary>
        public float powerLossSelfDestructTime = 3;
        public float targetLostTime = 3;

        [HeaderAttribute("Flak")]
        public float flakRange = 3;
        public float flakDamage = 40;
        public float flakTime = 0.1f;
    }
}
