/*
 * Base for mode parameter assets, giving extra customization items, a six-player cap and a
 * countdown timer of 10 by default.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Keeps game mode parameters
    /// </summary>
    public class GameModeParameters : ScriptableObject
    {
        [Header("Extra customization")]
        public CustomizationConfig extraCustomizationItems;

        [Header("Players")]
        public int maxPlayers = 6;

        [Header("Timers")]
        public float countdownTimer = 10;
    }
}
