/*
 * Configuration for frostbite. Every damageTickRate seconds it deals hpPercDamagePerTick as a
 * fraction of hit points, so 0.1 is a tenth.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_Frostbite", menuName = "TalviNix/Config/Hero/Modifiers/Frostbite",
        order = 0)]
    public class ModifierParams_Frostbite : ModifierParameters
    {
        public float hpPercDamagePerTick = 0.1f;
        public float damageTickRate = 1f;
    }
}
