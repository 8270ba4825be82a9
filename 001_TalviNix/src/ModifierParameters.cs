/*
 * Generic modifier asset pairing modifier and effect prefab references with a duration, 15 by
 * default.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParameters_Generic", menuName = "TalviNix/Config/Modifiers/ModifierParameters_Generic")]
    public class ModifierParameters: ScriptableObject
    {
        [Header("Prefabs")]
        public PrefabAssetReference modifier;
        public PrefabAssetReference effect;

        [Header("Parameters")]
        public float duration = 15;
    }
}
