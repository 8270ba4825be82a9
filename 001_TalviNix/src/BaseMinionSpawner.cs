/*
 * Keeps a list of the minions it spawned through GameManagers.Actors and tags each with itself, so
 * a minion that dies on the master removes itself via RemoveMinion. Adding raises OnMinionAdded,
 * and removal destroys the actor after a delay and raises OnMinionRemoved. Queries return a random
 * tracked minion or the nearest one, and GetRandomLocation is the spawn-point hook for subclasses.
 */
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace TalviNix
{

    public class BaseMinionSpawner : MonoBehaviour
    {
        public System.Action<BaseMinion> OnMinionAdded;
        public System.Action<BaseMinion> OnMinionRemoved;

        public EntityId owner;

        protected List<BaseMinion> _activeMinions;


        // ------------------------------------------------------------------------
        #region UnityAPI

        public virtual void Awake()
        {
            _activeMinions = new List<BaseMinion>();

            // Awake overwrites whatever owner the inspector held, so owner has to be set after
            // Awake.
            owner = EntityId.Invalid;
        }

        #endregion

        // ------------------------------------------------------------------------
        #region Public Methods


        public BaseMinion AddMinion(GameObject prefab, Vector3 position, Quaternion rotation, System.Action<GameObject> minionCreatedCallback = null)
        {
            // Returns null when the prefab or actor manager is missing, when spawning fails, or
            // when the spawned object has no BaseMinion; in that last case the object exists but
            // isn't tracked.
            if (prefab && GameManagers.Actors != null)
            {
                var minion = GameManagers.Actors.Spawn(owner, prefab, position, rotation, minionCreatedCallback);


                if (minion)
                {
                    var m = minion.GetComponent<BaseMinion>();

                    if (m)
                    {
                        m.spawner = this;
                        _activeMinions.Add(m);

                        if (OnMinionAdded != null)
                        {
                            OnMinionAdded(m);
                        }

                        return m;
                    }
                }
            }

            return null;
        }

        public int GetMinionCount()
        {
            return _activeMinions != null ? _activeMinions.Count : 0;
        }

        public void KillMinions()
        {
            // Walks backwards so the loop stays valid if a minion leaves the list while its state
            // changes.
            for (var i = _activeMinions.Count - 1; i >= 0; i--)
            {
                _activeMinions[i].State = Actor.States.Dead;
            }
        }

        public bool RemoveMinion(BaseMinion minion, float delay = 2.0f)
        {
            // An untracked or already removed minion returns false and isn't destroyed again.
            if (_activeMinions.Contains(minion))
            {
                _activeMinions.Remove(minion);
                minion.DestroyActor(delay);

                if (OnMinionRemoved != null)
                {
                    OnMinionRemoved(minion);
                }

                return true;
            }

            return false;
        }

        public void RemoveAllMinions(float delay = 0.0f)
        {
                 
                for (var i = _activeMinions.Count - 1; i >= 0; i--)
                {
                    _activeMinions[i].DestroyActor(delay);

                    if (OnMinionRemoved != null)
                    {
                        // Listeners see each minion while it is still in the list; the list is
                        // cleared only after the loop.
                        OnMinionRemoved(_activeMinions[i]);
                    }
                }

                _activeMinions.Clear();
        }

        public BaseMinion GetRandomMinion()
        {
            // Integer Random.Range excludes the upper bound, so 3 minions give index 0, 1 or 2.
            return GetMinionCount() > 0 ? _activeMinions[Random.Range(0, GetMinionCount())] : null;
        }

        public BaseMinion GetClosestMinion(Vector3 pos)
        {
            BaseMinion closestMinion = null;

            var closestDist = float.MaxValue;

            if (_activeMinions != null)
            {
                for (var i = _activeMinions.Count - 1; i >= 0; i--)
                {
                    // Squared distance ranks the same as distance without a square root; on a tie
                    // the later list entry wins, because it is checked first.
                    var dist = VectorMath.V3DeltaSqrMagnitude(_activeMinions[i].transform.position, pos);
                    if (dist < closestDist)
                    {
                        closestMinion = _activeMinions[i];
                        closestDist = dist;
                    }
                }
                
                return closestMinion;
            }

            return null;
        }


        public virtual void GetRandomLocation(out Vector3 position, out Quaternion rotation)
        {
            // The base spawn point is the spawner's own transform.
            position = transform.position;
            rotation = transform.rotation;
        }

        #endregion
    }

}
