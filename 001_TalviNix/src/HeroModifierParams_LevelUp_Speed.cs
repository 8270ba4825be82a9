/*
 * Level-up speed config asset holding movement speed, evade time and evade speed amounts, which
 * HeroModifierEffect_LevelUp_Speed passes to AddResource.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_LevelUp_Speed", menuName = "TalviNix/Config/Hero/Modifiers/LevelingUp/Speed")]
    public class HeroModifierParams_LevelUp_Speed : HeroModifierParams_LevelUp_Base
    {
        public float levelUpSpeedValueAdditive = .2f;
        public float levelUpEvadeTimeAdditive = .1f;
        public float levelUpEvadeSpeedAdditive = .1f;
    }
}
