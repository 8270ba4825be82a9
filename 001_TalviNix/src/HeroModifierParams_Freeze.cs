/*
 * Configuration asset for freeze. damageToBreak is how much non-boss damage the freeze absorbs
 * before it is removed.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroModifierParams_Freeze", menuName = "TalviNix/Config/Hero/Modifiers/Freeze",
        order = 0)]
    public class HeroModifierParams_Freeze : ModifierParameters
    {
        public float damageToBreak = 200f;
    }
}
