/*
 * Hero rage gadget asset adding an integer rage cost, which starts at 0 on a new asset because it
 * has no initializer.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "Gadget_RageItemParams", menuName = "TalviNix/Config/Hero/Gadgets/Gadget_RageItemParams")]
	public class Gadget_RageItemParams : GadgetParams
	{
        public int rageCost;
	}
}
