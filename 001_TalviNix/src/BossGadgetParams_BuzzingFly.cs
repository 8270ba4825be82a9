/*
 * Creatable boss gadget asset that adds only maxNumberOfFlies, default 1, to the inherited
 * cooldown and rage settings.
 */
namespace TalviNix 
{
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "BossGadgetParams_BuzzingFly", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_BuzzingFly")]
	public class BossGadgetParams_BuzzingFly : BossGadgetParams
	{
        [Header("Minion Parameters")]
        public int maxNumberOfFlies = 1;
    }
}
