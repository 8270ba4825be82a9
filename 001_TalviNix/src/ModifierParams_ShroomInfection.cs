/*
 * Editor-created config for the shroom infection modifier.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_ShroomInfection", menuName = "TalviNix/Config/Hero/Modifiers/ShroomInfection")]
    public class ModifierParams_ShroomInfection : ModifierParameters
    {
        #region Members

        /// <summary>
        /// minionsSpawned sets the spawner's count. damageHpRatio is the fraction of current
        /// hitpoints removed every damageInterval seconds.
        /// </summary>
        [Header("Spawn Parameters")]
        public int minionsSpawned = 3;
        public float damageInterval = 0.4f;
        public float damageHpRatio = 0.05f;

        #endregion
    }
}
