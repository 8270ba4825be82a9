/*
 * Boss gadget asset for Enrage holding a max HP cost ratio, a cost curve and an activation effect
 * reference.
 */
namespace TalviNix 
{
    using UnityEngine;

	[CreateAssetMenu(fileName = "BossGadgetParams_Enrage", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_Enrage")]
	public class BossGadgetParams_Enrage : BossGadgetParams
	{
		[Header("Properties")]
        [Range(0, 0.9f)]
        public float maxHpCostRatio = 0.55f;
        public AnimationCurve costCurve;
        public GameFxAssetReference activation;
	}
}
