/*
 * Poison tuning: the sickness asset to add on repeated refreshes, the total damage spread over the
 * duration, and the tick interval in seconds.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_Poison", menuName = "TalviNix/Config/Boss/Modifiers/Poison")]
    public class ModifierParams_Poison : ModifierParameters
    {
        public DataAssetReference sicknessParams = default;
        
        [Header("Poison Dot")]
        public int dotDamage = 300;
        public float dotRate = 0.8f;
    }
}
