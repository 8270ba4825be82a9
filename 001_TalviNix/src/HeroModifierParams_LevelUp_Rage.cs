/*
 * Level-up rage config asset; HeroModifier_LevelUp_Rage adds its amount, 0.5 by default, to
 * RageGainMultiplier.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_LevelUp_Rage", menuName = "TalviNix/Config/Hero/Modifiers/LevelingUp/Rage")]
    public class HeroModifierParams_LevelUp_Rage : HeroModifierParams_LevelUp_Base
    {
        public float levelUpRageGainMultiplierAdditive = .5f;
    }
}
