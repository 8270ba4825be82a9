using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_Sickness", 
        menuName = "TalviNix/Config/Boss/Modifiers/Sickness")]
    public class ModifierParams_Sickness : ModifierParameters
    {
        /// <summary>
        /// Reference read by nothing in the sickness code.
        /// </summary>
        public DataAssetReference sicknessParams = default;
    }
}
