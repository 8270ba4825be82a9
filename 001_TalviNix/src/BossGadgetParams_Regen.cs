/*
 * Boss regen gadget asset holding a heal decay ratio and a tick delay, a base and an upgraded pair
 * of HP regen ratio and regen time, and an activation effect.
 */
namespace TalviNix 
{
    using UnityEngine;

	[CreateAssetMenu(fileName = "BossGadgetParams_Regen", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_Regen")]
	public class BossGadgetParams_Regen : BossGadgetParams
	{
		[Header("Properties")]
		public float healDamageDeacayRatio = 1f;
        public float healOverTimeTickDelay = 0.25f;

        /// <summary>
        /// Range restricts only the inspector slider to 0–0.9; values already stored or set from
        /// code are not clamped by it.
        /// </summary>
        [Range(0, 0.9f)]
        public float hpRegenRatio = 0.33f;
        public float hpRegenTime = 2f;
        [Range(0, 0.9f)]
        public float hpRegenRatioUpgraded = 0.25f;
        public float hpRegenTimeUpgraded = 1f;

        public GameFxAssetReference activation;
	}
}
