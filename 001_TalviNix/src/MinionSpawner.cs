/*
 * Spawns minions from a library prefab ahead of the spawner, one every spawnInterval seconds,
 * until minionCount attempts are made or the live cap is hit. Activate starts the routine unless
 * one is running; Deactivate stops it. Each minion goes to a random point in a cone ahead, pulled
 * back toward the spawner when the NavMesh blocks the way, and takes the spawner's colour if it is
 * colorable.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.Assets;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace TalviNix
{
    public class MinionSpawner : BaseMinionSpawner, IColorable
    {
        [Header("Spawner Params")]
        public PrefabAssetReference minion;
        public int minionCount;
        /// <summary>
        /// Cap on _activeMinions, checked by both the routine and _Spawn.
        /// </summary>
        public int maxMinionCount = 10;
        public float spawnInterval;
        public float spawnOffset = 10;
        public float spawnRadiusMin = 10;
        public float spawnRadiusMax = 15;
        /// <summary>
        /// Yaw spread in degrees on each side of forward, used for both position and facing.
        /// </summary>
        public float spawnRotationRand = 90;

        bool _active;

        Coroutine _spawnRoutine;
        bool _spawning;
        public Color ColorableColor { get; set; }

        public virtual void Spawn()
        {
            _Spawn();
        }

        public virtual void Activate(PlayerEntity activatingPlayer, bool useOwnerCollision = false)
        {
            // _active is set even when a routine is already running, in which case nothing new
            // starts.
            _active = true;
            if (!_spawning)
            {
                _spawnRoutine = StartCoroutine(SpawnRoutine(useOwnerCollision));
            }
        }

        public virtual void Deactivate(PlayerEntity activatingPlayer)
        {
            if (!_active)
            {
                return;
            }

            if (_spawnRoutine != null)
            {
                StopCoroutine(_spawnRoutine);
            }

            _spawning = false;
            _active = false;
        }

        BaseMinion _Spawn()
        {
            if (_activeMinions.Count < maxMinionCount)
            {
                GameObject minionGo = GameObjectsLibrary.GetObject(minion.name);
                if (minionGo)
                {
                    // With defaults the point is 10 units ahead plus 10 to 15 units within 90
                    // degrees of forward, so about 14 to 25 units from the spawner.
                    Quaternion rot = Quaternion.Euler(0, Random.Range(-spawnRotationRand, spawnRotationRand), 0);
                    Vector3 pos = transform.position + transform.forward * spawnOffset + rot * transform.forward * Random.Range(spawnRadiusMin, spawnRadiusMax);
                    // If the NavMesh blocks the straight path, the minion is placed at the hit
                    // point moved back toward the spawner by a quarter of spawnOffset, 2.5 units
                    // by default.
                    if (NavMesh.Raycast(transform.position, pos, out var hit, NavMesh.AllAreas))
                    {
                        pos = hit.position + (transform.position - hit.position).normalized * spawnOffset * .25f;
                    }
                    // Facing combines the spawner's rotation with the same random yaw.
                    BaseMinion spawnedMinion = AddMinion(minionGo, pos, transform.rotation * rot, null);
                    var colorable = spawnedMinion.GetComponent<IColorable>();
                    if(colorable != null)
                        colorable.ColorableColor = ColorableColor;
                    return spawnedMinion;
                }
            }
            return null;
        }

        IEnumerator SpawnRoutine(bool ownerCollision)
        {
            _spawning = true;
            for (int i = 0; i < minionCount; i++)
            {
                // since we limit how many minions can be alive at once, we need to check whenever we want to spawn a minion if any previously spawned hasn't died yet
                if (_activeMinions.Count >= maxMinionCount)
                {
                    // Reaching the cap ends the routine instead of waiting, so spawning more needs
                    // another Activate.
                    break;
                }
                
                BaseMinion minion = _Spawn();

                if (minion && ownerCollision)
                {
                    // With ownerCollision, the minion's damage receiver takes the spawner's owner
                    // id.
                    minion.DmgReceiver.OwnerId = owner;
                }

                // The wait also follows the last spawn, so _spawning stays true for one more
                // interval.
                yield return new WaitForSeconds(spawnInterval);
            }

            _spawning = false;
        }
    }
}
