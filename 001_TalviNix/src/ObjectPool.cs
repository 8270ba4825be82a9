using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Hands out instances of poolObject, reusing one that is free and instantiating a new one
    /// otherwise. An object with IPoolable is free when it says so, any other object when it is
    /// inactive. With an aliveTime above zero an object is destroyed that long after it was
    /// handed out, and OnObjectRemoved is raised.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        public GameObject poolObject;
        public Transform poolObjectParent;
        public float aliveTime;

        public event Action<GameObject> OnObjectRemoved;

        private class PooledObject
        {
            public GameObject gameObject;
            public IPoolable poolable;
            public float takenTime;
        }

        private List<PooledObject> _objects = new List<PooledObject>();

        public GameObject Get()
        {
            PooledObject pooled = null;
            for (int i = 0; i < _objects.Count; i++)
            {
                PooledObject candidate = _objects[i];
                if (candidate.gameObject == null)
                {
                    continue;
                }
                bool free = candidate.poolable != null ? candidate.poolable.IsAvailable() : !candidate.gameObject.activeSelf;
                if (free)
                {
                    pooled = candidate;
                    break;
                }
            }

            if (pooled == null)
            {
                GameObject obj = Instantiate(poolObject, poolObjectParent);
                pooled = new PooledObject { gameObject = obj, poolable = obj.GetComponent<IPoolable>() };
                _objects.Add(pooled);
            }

            pooled.takenTime = Time.time;
            pooled.gameObject.SetActive(true);
            return pooled.gameObject;
        }

        public T Get<T>()
        {
            return Get().GetComponent<T>();
        }

        private void Update()
        {
            for (int i = _objects.Count - 1; i >= 0; i--)
            {
                PooledObject pooled = _objects[i];
                if (pooled.gameObject == null)
                {
                    _objects.RemoveAt(i);
                    continue;
                }

                float lifetime = aliveTime;
                if (pooled.poolable != null && pooled.poolable.AliveTimeOverride > 0f)
                {
                    lifetime = pooled.poolable.AliveTimeOverride;
                }

                if (lifetime > 0f && Time.time - pooled.takenTime >= lifetime)
                {
                    _objects.RemoveAt(i);
                    OnObjectRemoved?.Invoke(pooled.gameObject);
                    Destroy(pooled.gameObject);
                }
            }
        }
    }
}
