/*
 * Spawns the four fortress minion types. Each public method looks up its prefab in
 * GameObjectsLibrary by the asset reference's name, then hands it to AddMinion at the given
 * transform. The minion that AddMinion creates is returned to the caller.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    public class FortressMinionSpawner : BaseMinionSpawner
    {
        [Header("Spawner Params")]
        public PrefabAssetReference rangedMinion;
        public PrefabAssetReference upgradedRangedMinion;
        public PrefabAssetReference bruteMinion;
        public PrefabAssetReference eggMinion;

        /// <summary>
        /// Hidden from the inspector, so it is expected to be set from code.
        /// </summary>
        [HideInInspector]
        public Vector3 targetPosition;


        public BaseMinion SpawnUpgradedRanged(Transform spawnTransform)
        {

            GameObject m = GameObjectsLibrary.GetObject(upgradedRangedMinion.name);
            return _SpawnMinion(m, spawnTransform);
        }

        public BaseMinion SpawnBrute(Transform spawnTransform)
        {
            GameObject m = GameObjectsLibrary.GetObject(bruteMinion.name);
            return _SpawnMinion(m, spawnTransform);
        }

        public BaseMinion SpawnRanged(Transform spawnTransform)
        {
            GameObject m = GameObjectsLibrary.GetObject(rangedMinion.name);
            return _SpawnMinion(m, spawnTransform);
        }

        public BaseMinion SpawnEgg(Transform spawnTransform)
        {
            GameObject m = GameObjectsLibrary.GetObject(eggMinion.name);
            return _SpawnMinion(m, spawnTransform);
        }

        /// <summary>
        /// All four spawn methods funnel through here. Only the transform's position and rotation
        /// are used, not its parent or scale.
        /// </summary>
        private BaseMinion _SpawnMinion(GameObject minionPrefab, Transform spawnTransform)
        {
            return AddMinion(minionPrefab, spawnTransform.position, spawnTransform.rotation);
        }
    }
}
