/*
 * Configuration for the smoke debuff. The effect reads maxStackNumber, wobbleBossStrength_Free and
 * the two viking wobble fields. The strengths are added on each application, while
 * wobbleVikingFreq is assigned once, on begin.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_GanjaSmoke", menuName = "TalviNix/Config/Hero/Modifiers/GanjaSmoke",
        order = 0)]
    public class ModifierParams_GanjaSmoke : ModifierParameters
    {
        [Header("Trap Effect Params")]
        public float overrideHeroDuration = 10f;
        public int maxStackNumber = 3;
        public float wobbleBossStrength_Dir = 0.4f;
        public float wobbleBossFreq_Dir = 1f;
        public float wobbleBossStrength_Free = 0.4f;
        public float wobbleBossFreq_Free = 1f;
        
        public float wobbleVikingStrength = 0.4f;
        public float wobbleVikingFreq = 1f;
    }
}
