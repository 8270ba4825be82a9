/*
 * Two survival assets: SurvivalMatchAssets extends the match assets with a monster table and
 * inventory, deployer and map obstacle prefab references, and SurvivalParameters extends the mode
 * parameters with a frostbite prefab, resource gathering entries and timing values.
 */
using TalviNix.Assets;
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "SurvivalMatchAssets", menuName = "TalviNix/Config/Game/SurvivalMatchAssets")]
    public class SurvivalMatchAssets : MatchAssets
    {
        public MonsterTable monsters;

        public PrefabAssetReference inventoryPrefab;

        public PrefabAssetReference deployerPrefab;

        public PrefabAssetReference mapObstaclePrefab;
    }


    /// <summary>
    /// Default parameters for Survival Mode
    /// </summary>
    [CreateAssetMenu(fileName = "Survival", menuName = "TalviNix/Config/Modes/Survival")]
    public class SurvivalParameters : GameModeParameters
    {
        public PrefabAssetReference frostbite;

        [Header("Resource Gathering")]
        public ResourceGatheringData[] resourceGatherings;

        [Header("Extras")]
        public float winCheerDelay = 0f;
        [Space]
        public float lifeDuration = 3600f;//1h 3600s
        public float minLootSurvivalTime = 300;//5 mins    
        public float tierChangeInterval = 480f;
        
        /// <summary>
        /// Each entry pairs a currency ItemInfo with a stats name string.
        /// </summary>
        [System.Serializable]
        public struct ResourceGatheringData
        {
            public ItemInfo currencyInfo;
            public string statsName;        
        }
    }
}
