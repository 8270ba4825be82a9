/*
 * Configuration asset for the berserker modifier. The effect reads radius, minRangeRatio and
 * charges to size its aura, where minRangeRatio is the aura's scale at zero charges.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_Berserker", menuName = "TalviNix/Config/Hero/Modifiers/Berserker",
        order = 0)]
    public class HeroModifierParams_Berserker : ModifierParameters
    {
        [Space]
        public float radius;
        public DataAssetReference damageModifier;
        public float selfRageMultiplierAdditive = -1000f;

        public float minRangeRatio = 0.3f;

        public int charges = 5;
        public float chargeDurationOverride = 4f;
    }
}
