/*
 * Boss gadget asset that adds no fields, holding only the inherited cooldown and rage settings.
 */
namespace TalviNix 
{
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "BossGadgetParams_Hazard", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_Hazard")]
	public class BossGadgetParams_Hazard : BossGadgetParams
	{
	}
}
