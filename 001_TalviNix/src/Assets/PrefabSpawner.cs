/*
 * Creates at most one instance of a prefab at a time, as a child of the spawner. Each copy gets a
 * companion component that clears the spawner's reference when the copy is destroyed, so Spawn can
 * create it again. The generic subclass adds a static per-type Instance set in Awake, optional
 * survival across scene loads, and optional spawning on Awake.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    public class PrefabSpawner : MonoBehaviour
    {
        public GameObject prefab;
        public bool persistent;
        public bool spawnOnAwake;

        public GameObject PrefabInstance { get; set; }

        public void Spawn()
        {
            if (PrefabInstance == null)
            {
                PrefabInstance = Instantiate(prefab, transform);
                PrefabInstance.AddComponent<PrefabSpawnerInstance>().Spawner = this;
            }
        }
    }

    public abstract class PrefabSpawner<T> : PrefabSpawner
        where T : PrefabSpawner<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            // A later Awake of the same type overwrites Instance, and OnDestroy clears it
            // whichever object held it.
            Instance = this as T;
            if (persistent)
            {
                DontDestroyOnLoad(gameObject);
            }

            if (spawnOnAwake)
            {
                Spawn();
            }
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }
    }

    public class PrefabSpawnerInstance : MonoBehaviour
    {
        public PrefabSpawner Spawner { get; set; }

        private void OnDestroy()
        {
            Spawner.PrefabInstance = null;
        }
    }
}
