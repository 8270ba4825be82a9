/*
 * Configuration for healing: healPointsPerTick hit points are added whenever more than tickRate
 * seconds have passed since the last tick.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_Heal", menuName = "TalviNix/Config/Hero/Modifiers/Heal",
        order = 0)]
    public class ModifierParams_Heal : ModifierParameters
    {
        public float healPointsPerTick;
        public float tickRate;
    }
}
