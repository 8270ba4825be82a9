/*
 * Runs a boss-triggered hazard that spawns one minion and shows the map rim while it lives.
 * OnStartMaster has to run before the IBossActivable calls, because it loads the hazard parameters
 * and the BaseMinionSpawner that Play, Stop, IsReadyToUse and GetBossCooldown rely on. Play starts
 * SpawnMinion, which sends e_mapRim over the control channel and spawns the minion after one
 * second. It then waits until the spawner reports no minions and sends e_mapRim again to hide the
 * rim. _OnControlEvent receives those events and applies them to the geometry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class CuteRabbitSpawnerActor : Actor, IBossActivable
    {
        [Header("Spawner")]
        public TalviNix.Assets.PrefabAssetReference minion;
        public TalviNix.Assets.DataAssetReference parameters;

        [Space]
        public bool showMapRimWhenActivated = true;

        /// <summary>
        /// Control event id for the map rim toggle; it carries a BoolEventData.
        /// </summary>
        protected const int e_mapRim = 5;

        protected BaseMinionSpawner _spawner;
        protected BaseMinion _minion;
        protected HazardParameters _hazardParams;

        protected Coroutine _activatingRoutine;

        public List<Transform> spawnTransforms;

        #region Methods

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            _hazardParams = MatchMode.Parameters.GetHazard(parameters.name);
            _spawner = GetComponent<BaseMinionSpawner>();
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the chosen index is always
        /// between 0 and Count - 1; with no spawn transforms the minion appears at this actor's own
        /// position.
        /// </summary>
        IEnumerator SpawnMinion()
        {
            if (showMapRimWhenActivated)
                _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);

            yield return new WaitForSeconds(1f);

            var minionObject = GameObjectsLibrary.GetObject(minion.name);

            Transform spawnerTransform = this.transform;

            if (spawnTransforms != null && spawnTransforms.Count > 0)
                spawnerTransform = spawnTransforms[UnityEngine.Random.Range(0, spawnTransforms.Count)];

            _minion = _spawner.AddMinion(minionObject, spawnerTransform.position, spawnerTransform.rotation);

            // Waits for the spawner's total count, so any minion the spawner holds keeps the rim
            // up.
            yield return new WaitUntil(() => _spawner.GetMinionCount() == 0);

            if (showMapRimWhenActivated)
                _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_mapRim:
                    // Geometry may not exist yet when the event arrives, in which case the rim
                    // value is dropped.
                    if (Geometry != null)   ((HazardGeometry)Geometry).ShowMapRim = (data as BoolEventData).value;
                    break;
            }
        }

        #endregion

        #region IBossActivable Members

        public float GetBossCooldown()
        {
            return _hazardParams.bossActivationCooldown;
        }

        public void Play()
        {
            // Stops the running spawn routine first, so two routines never spawn minions at the
            // same time.
            if (_activatingRoutine != null)
                StopCoroutine(_activatingRoutine);

            _activatingRoutine = StartCoroutine(SpawnMinion());
        }

        public void Stop()
        {
            StopAllCoroutines();
            _spawner.KillMinions();
        }

        public bool IsReadyToUse()
        {
            // Returns false until OnStartMaster has found the spawner, and while any minion is
            // alive.
            return _spawner && _spawner.GetMinionCount() == 0;
        }

        #endregion
    }
}
