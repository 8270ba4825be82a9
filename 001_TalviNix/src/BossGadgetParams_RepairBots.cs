/*
 * Boss gadget asset describing repair bot minions. It holds their hit points and movement (speed,
 * acceleration, turn speed), timings for mining, wandering and changing destination, and a random
 * movement distance range. It also sets a bot count limit and barrel heal, hit points and
 * explosion damage.
 */
namespace TalviNix 
{
	using UnityEngine;
	
    [CreateAssetMenu(fileName = "BossGadgetParams_RepairBots", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_RepairBots")]
	public class BossGadgetParams_RepairBots : BossGadgetParams
	{
		[Header("Minion Parameters")]
        public float hitPoints = 200;

        public float movementSpeed = 30;
        public float acceleration = 60;
        public float turnSpeed = 300;
        public float miningTime = 4;
        public float wanderingTime = 3;
        public float changeDestinationTime = 1;
        /// <summary>
        /// Together with the next field this bounds a random movement distance, 10 to 40 by
        /// default.
        /// </summary>
        public float minRandomMovementDistance = 10;
        public float maxRandomMovementDistance = 40;

		[Header("Healing Parameters")]
        public int maxNumberOfBots = 1;

        public float barrelHeal = 200;
        public float barrelHitPoints = 100;
        public float barrelExplosionDamage = 100;
	}
}
