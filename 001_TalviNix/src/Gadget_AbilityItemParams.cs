/*
 * Hero ability gadget settings with a cooldown marked modifiable and a duration; the class has no
 * Create menu entry.
 */
using TalviNix.CustomParameters;
using UnityEngine;

namespace TalviNix
{
    public class Gadget_AbilityItemParams : GadgetParams
    {
        [FloatModifiableParam("HeroAbilityCd", 1, 1000, 1)]
        public float cooldown;

        public float duration;
        
        /// <summary>
        /// Always returns 1; Unity does not serialize properties, so an asset cannot change this
        /// value.
        /// </summary>
        public int AbilityFlags => 1;
    }
}
