using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    /// <summary>
    /// Modifier that can be stacked several times to slow the target
    /// </summary>
    [CreateAssetMenu(fileName = "Modifier_Rope", 
        menuName = "TalviNix/Config/Boss/Modifiers/Rope")]
    public class ModifierParams_Rope : ModifierParameters
    {
        /// <summary>
        /// Limits both modifier refreshes and effect slows; on heroes the final stack is the root.
        /// </summary>
        public int maxStackCount = 2;
        /// <summary>
        /// Should not exceed maxStackCount, since the count never passes the cap and the announcer
        /// would never play.
        /// </summary>
        public int narratorVoiceStackCount = 2;
        
        [Header("Boss")]
        public float movementSpeedDecayBoss = 0.2f; //Boss stackable
        public float attackSpeedDecayBoss = 0.2f; //Boss stackable
        
        [Header("Hero")]
        public float movementSpeedDecayHero = 0.2f; //Heroes stackable, last stack becomes a ROPE
        public float attackSpeedDecayHero = 0.2f; //Heroes stackable
        
        [Header("Actor")]
        public float movementSpeedDecaActor = 0.2f; //Actor stackable
        public float attackSpeedDecayActor = 0.2f; //Actor stackable
    }
}
