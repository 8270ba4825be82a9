/*
 * Configuration asset for the damage level-up. levelUpDamageMultiplierAdditive is added to the
 * damage multiplier on each setup and each refresh.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_LevelUp_Damage", menuName = "TalviNix/Config/Hero/Modifiers/LevelingUp/Damage",
        order = 0)]
    public class HeroModifierParams_LevelUp_Damage : HeroModifierParams_LevelUp_Base
    {
        public float levelUpDamageMultiplierAdditive = 0.5f;
    }
}
