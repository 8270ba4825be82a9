/*
 * Boss-activated hazard that, once played, spawns a set number of icicle actors in salvos around
 * itself. Each icicle is aimed horizontally at a random hero player. Play starts the spawning
 * coroutine and broadcasts the map rim on. IsReadyToUse and GetBossCooldown let the boss gate
 * reuse by a cooldown measured from the last activation.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class FallingIcicleHazardActor : Actor, IBossActivable
    {
        [Header("References")]
        public Assets.PrefabAssetReference icicleActor;
        
        [Header("Parameters")]
        public Assets.DataAssetReference parameters;

        public float spawnRadiusMin = 40.0f;
        public float spawnRadiusMax = 60.0f;
        
        /// <summary>
        /// Written when the spawning coroutine starts, not when it ends.
        /// </summary>
        private float _lastActivationTime;
        private Coroutine _icicleRoutine;
        
        private bool _running;
        
        /// <summary>
        /// The map-rim event carries a BoolEventData that switches the HazardGeometry rim on or
        /// off.
        /// </summary>
        protected const int e_mapRim = 5;
        
        public FallingIcicleHazardParams HazardParams { 
            get; 
            protected set;
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            // Parameters are loaded only on the master, so IsReadyToUse reports false elsewhere
            // until they are set.
            HazardParams = MatchMode.Parameters.GetHazard(parameters.name) as FallingIcicleHazardParams;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            
            switch (eventId)
            {
                case e_mapRim:
                {
                    // The value is applied only when geometry is present.
                    if (Geometry != null)
                    {
                        ((HazardGeometry)Geometry).ShowMapRim = ((BoolEventData)data).value;
                    }
                }
                    break;
            }
        }
        
        public float GetBossCooldown()
        {
            return HazardParams.bossActivationCooldown;
        }

        /// <summary>
        /// Ready only when no run is in progress and the cooldown has passed; for example with a
        /// cooldown of 30 and a last start at 100, it becomes ready at time 130.
        /// </summary>
        public bool IsReadyToUse()
        {
            if (HazardParams == null)
                return false;

            var ready = !_running && _lastActivationTime + HazardParams.bossActivationCooldown <= Time.time;
            
            return ready;
        }

        /// <summary>
        /// A repeated Play discards the running sequence and starts a full new one, resetting the
        /// activation time.
        /// </summary>
        public void Play()
        {
            if (_icicleRoutine != null)
            {
                StopCoroutine(_icicleRoutine);
            }
            
            _icicleRoutine = StartCoroutine(_FallingIcicleRoutine());

            _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);
        }

        /// <summary>
        /// Stops every coroutine on this component, including the spawning sequence.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();

            _running = false;
        }

        private IEnumerator _FallingIcicleRoutine()
        {
            _running = true;
            _lastActivationTime = Time.time;

            // With totals of 5 and 2 per salvo, the salvos hold 2, 2 and 1 shard.
            var projectilesCount = HazardParams.totalShardsCount;
            while (projectilesCount > 0)
            {
                // A random pause of minSalvoDelay to maxSalvoDelay comes before each salvo.
                yield return new WaitForSeconds(UnityEngine.Random.Range(HazardParams.minSalvoDelay, HazardParams.maxSalvoDelay));
                
                var currentSalvoCount = HazardParams.salvoShardCount;
                while (currentSalvoCount > 0 && projectilesCount > 0)
                {
                    // interSalvoDelay comes before every shard, including the first one of a
                    // salvo.
                    yield return new WaitForSeconds(HazardParams.interSalvoDelay);
            
                    SpawnIcicle();

                    currentSalvoCount--;
                    projectilesCount--;
                }
            }

            _running = false;
        }

        public void SpawnIcicle()
        {
            // The int overload of Random.Range gives a whole-degree yaw from 0 to 359.
            var rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0);
            // The distance is drawn from spawnRadiusMin to 0.8 of spawnRadiusMax, which is 40 to
            // 48 with the defaults.
            var pos = transform.position + rot * transform.forward * UnityEngine.Random.Range(spawnRadiusMin, spawnRadiusMax * 0.8f);

            var targetPlayer = PlayerEntity.allHeroPlayers[UnityEngine.Random.Range(0, PlayerEntity.allHeroPlayers.Count)];
            // Y is zeroed on both points, so the icicle only yaws toward the target and never
            // pitches.
            var lookRot = Quaternion.LookRotation(targetPlayer.transform.position.WithY(0.0f) - pos.WithY(0.0f), Vector3.up);

            // Spawned with no owner, so the icicle leaves its damage areas' TeamId unchanged.
            GameManagers.Actors.Spawn(EntityId.Invalid, icicleActor.GetPrefab(), pos, lookRot);
        }
    }
}
