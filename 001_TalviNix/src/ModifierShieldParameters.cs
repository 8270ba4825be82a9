/*
 * Editor-created shield config. radius is the full-armor radius, and minRadiusRatio is the
 * fraction of it kept at zero armor.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierShieldParameters", menuName = "TalviNix/Config/Hero/Modifiers/Shield")]
    public class ModifierShieldParameters : ModifierParameters
    {
        public float radius;

		[Header("Shield Damage")]
        public float minRadiusRatio = 0.3f;
        public float totalArmor = 1000;

        [Header("End Flicker")]
		public float indestructableTime = 0.4f;
        public float flickerDuration = 2f;
        public float flickerEvery = 0.3f;
    }
}
