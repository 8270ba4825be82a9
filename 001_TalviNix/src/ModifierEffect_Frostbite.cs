/*
 * Declares a frostbite effect with no behaviour beyond the base ModifierEffect.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_Frostbite : ModifierEffect
    {
        
    }
}
