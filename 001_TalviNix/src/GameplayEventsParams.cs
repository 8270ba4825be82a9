/*
 * Stores the thresholds for three gameplay events as an asset: combo deaths, a boring-game rule
 * with three time steps and a damage value, and a hero no-special-hits rule. GameParameters
 * serializes one instance as its gameplayEvents chunk.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "GameplayEvents", menuName = "TalviNix/Config/Game/GameplayEvents")]
    public class GameplayEventsParams : ScriptableObject
    {
        [Header("Combo Deaths")]
        public int comboDeathsCount = 3;
        public float comboDeathsTimeFrame = 3;

        [Header("Boring Game")]
        public int boringGameDamage = 100;
        public int boringGameTime_1 = 30;
        public int boringGameTime_2 = 50;
        public int boringGameTime_3 = 60;

        [Header("Hero No Special Hits")]
        public int heroRageNoHitsCount = 2;
        public int heroRageNoHitsTimeFrame = 3;
        public int heroRageNoHitsEventCooldown = 5;
    }
}
