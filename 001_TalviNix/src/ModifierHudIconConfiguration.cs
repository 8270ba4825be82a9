/*
 * Asset pairing a modifier's HUD sprite with the background color used to tint its icon.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierIconConfig", menuName = "TalviNix/Config/Modifiers/Icon Config")]
    public class ModifierHudIconConfiguration : ScriptableObject
    {
        public Sprite icon;
        public Color background;
    }
}
