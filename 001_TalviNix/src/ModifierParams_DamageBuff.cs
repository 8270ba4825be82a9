/*
 * Configuration asset for the damage buff. The modifier adds damageIncrease and
 * abilityDamageMultiplier, and the effect adds attkSpeedMultiplier. The inspector limits each to
 * 0–3.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_DamageBuff", menuName = "TalviNix/Config/Hero/Modifiers/DamageBuff",
        order = 0)]
    public class ModifierParams_DamageBuff : ModifierParameters
    {
        [Space]
        [Range(0f, 3f)]
        public float damageIncrease = 0.25f;
        [Range(0f, 3f)]
        public float attkSpeedMultiplier = 1.5f;
        [Range(0f, 3f)]
        public float abilityDamageMultiplier = 0.25f;
    }
}
