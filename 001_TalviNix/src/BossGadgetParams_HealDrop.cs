/*
 * Boss gadget asset for healing totems, split in the inspector into three groups: a totem count
 * limit, deployment timing with fall time and damage, and the totem actor's HP, heal tick, heal
 * rate and active range.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "BossGadgetParams_HealDrop", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_HealDrop")]
	public class BossGadgetParams_HealDrop : BossGadgetParams
	{   
        [Header("Ability")]
        public int maxNumberOfTotems = 3;

        /// <summary>
        /// Space inserts a gap before the Header label, so the deployment group stands apart from
        /// the ability group in the inspector.
        /// </summary>
        [Space]
        [Header("Deployement")]
        public float targetReachTime = 0.6f;
        public float targetFollowMaxSpeed = 50;
        public float deployementTime = 3;
        public float fallTime = 0.5f;
        public int fallDamage = 100;

        [Space]
        [Header("Actor")]
        public int totemMaxHp = 300;
        public int healTick = 100;
        public float healRate = 1;
        public float activeRange = 23;
	}
}
