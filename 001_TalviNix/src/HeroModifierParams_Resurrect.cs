/*
 * Editor-created config asset read by the resurrect effect.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_Resurrect", menuName = "TalviNix/Config/Hero/Modifiers/Resurrect")]
    public class HeroModifierParams_Resurrect : ModifierParameters
    {
        #region Members

        [Space]
	    public float radius;

	    [Space]
	    public float maxIdealHpPool = 1200;

	    public float minHpPool = 300;

        public float minRangeRatio = 0.3f; //how much max hp will be shown compared to radius?

        [Space]
        public float resurrectHpAmmount = 300;

        public float selfRageMultiplierAdditive = -1000f;

	    public GameFxAssetReference ress;

	    public DataAssetReference damageModifier;
	    
        #endregion

    }
}
