/*
 * Holds the icon and tint that every level-up modifier config shares.
 */
using UnityEngine;

namespace TalviNix
{
    public abstract class HeroModifierParams_LevelUp_Base : ModifierParameters
    {
        public Sprite icon;
        public Color color;
    }
}
