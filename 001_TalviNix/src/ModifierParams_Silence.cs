/*
 * An empty asset type that lets a silence config be created from the menu.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParams_Silence", menuName = "TalviNix/Config/Hero/Modifiers/Silence")]
    public class ModifierParams_Silence : ModifierParameters
    {
    }
}
