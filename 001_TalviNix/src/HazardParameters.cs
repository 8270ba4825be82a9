using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Tuning asset shared by the map hazards and traps, found by name through
    /// GameParameters.GetHazard; each hazard kind adds its own settings in a subclass.
    /// </summary>
    public class HazardParameters : ScriptableObject
    {
        [Header("Damage")]
        public float damage = 10f;
        /// <summary>
        /// Seconds between two hits of the hazard's damage triggers on one target.
        /// </summary>
        public float rate = 0.33f;

        [Header("Boss")]
        /// <summary>
        /// Seconds the boss waits before it can set the hazard off again.
        /// </summary>
        public float bossActivationCooldown = 10f;
    }
}
