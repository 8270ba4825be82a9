/*
 * Asset-menu configuration for a deployer item. DeployerItemEffect reads deployableAssets to map
 * items to prefabs, and it uses minDiscardDistance and maxDiscardDistance as the Lerp range for
 * discard throws.
 */
using TalviNix.Assets;
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "DeployerItemParameters", menuName = "TalviNix/Config/Others/DeployerItemParameters")]
    public class DeployerItemParameters : ItemParameters
    {
        [Space]
        public ItemInfo currencyItem;
        public PackedDeployableAssets[] deployableAssets;

        [Space]
        public int activeInventorySize = 2;
        public float internalCooldown = 1.0f;

        [Space]
        public float minDiscardDistance = 10.0f;
        public float maxDiscardDistance = 20.0f;

        /// <summary>
        /// Pairs a deployable item with the prefab it spawns; each item may appear in only one
        /// entry.
        /// </summary>
        [System.Serializable]
        public class PackedDeployableAssets
        {
            public PrefabAssetReference actor;
            public ItemDeployableInfo deployableItem;
            public bool consumeItem;
            public float activationCooldown = 1.0f;
            public int cost = 1;
        }
    }
}
