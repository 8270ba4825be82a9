/*
 * Level-up health config that can be created from the asset menu; its amount defaults to 0.5.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_LevelUp_Health", menuName = "TalviNix/Config/Hero/Modifiers/LevelingUp/Health")]
    public class HeroModifierParams_LevelUp_Health : HeroModifierParams_LevelUp_Base
    {
        public float levelUpHealthMultiplierAdditive = .5f;
    }
}
