/*
 * Creatable boss gadget asset adding a modifier immunity time, 5 by default, and an effect
 * reference.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "BossGadgetParams_Dispel", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_Dispel")]
	public class BossGadgetParams_Dispel : BossGadgetParams
	{
		[Header("Properties")]
        public float modifierImmunityTime = 5;
        public GameFxAssetReference effect;
	}
}
