/*
 * Controls a minion-spawning hazard. While players stand in the activation trigger, a coroutine
 * ramps an activation progress from its current value to 1 over spawnerActivationTime; when
 * everyone leaves, it ramps back to 0 over spawnerDeactivationTime. Reaching 1 with no minion
 * alive starts SpawnMinion, which raises events, waits spawnDelay, adds a minion through
 * BaseMinionSpawner and pulses a damage area. Trigger callbacks are hooked only on the master
 * instance, while visuals follow control events forwarded to ValhallaHazardGeometry. A boss can
 * also drive it directly through Play, Stop and IsReadyToUse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TalviNix.Assets;

namespace TalviNix
{
    public class ValhallaHazardActor : Actor, IBossActivable
    {
        [Header("Spawner")]
        public PrefabAssetReference minion;
        public DataAssetReference parameters;
        [Header("Activation Trigger")]
        public TriggerRelay activationTrigger;
        public LayerMask activationTriggerMask;
        [Header("Spawn Damage")]
        public DamageArea spawnDamageArea;
        [Space]
        public bool showMapRimWhenActivated = true;
        /// <summary>
        /// Player colliders currently inside the trigger. The first entry starts the ramp up, and
        /// emptying the list starts the ramp down.
        /// </summary>
        protected List<Collider> _triggerColliders = new List<Collider>();

        protected Coroutine _activatingRoutine;
        protected float _activationProgress;
        protected ValhallaHazardParameters _hazardParams;
        protected ValhallaHazardGeometry _hazardGeometry;
        protected BaseMinionSpawner _spawner;
        protected BaseMinion _minion;
        /// <summary>
        /// True from the end of the ramp until the minion is assigned, which covers the spawnDelay
        /// window.
        /// </summary>
        private bool _spawningMinion;

        public const int e_activate    = 10;
        public const int e_spawnMinion = 11;
        protected const int e_mapRim   = 12;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            _hazardParams = (ValhallaHazardParameters)MatchMode.Parameters.GetHazard(parameters.name);
            // The damage area is configured once from the parameters, with no rage, and stays
            // disabled until SpawnMinion pulses it.
            spawnDamageArea.damage = (int)_hazardParams.damage;
            spawnDamageArea.rage     = 0;
            spawnDamageArea.throwHeroes = _hazardParams.spawnMegaDamage;
            spawnDamageArea.Owner    = Id;
            spawnDamageArea.gameObject.SetActive(false);
            _activationProgress = 0f;

            _spawner = GetComponent<BaseMinionSpawner>();
            // Removing a minion re-enables the activation trigger through OnMinionRemoved.
            _spawner.OnMinionRemoved += OnMinionRemoved;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Unsubscribes only on the master, mirroring the subscription made in OnStartMaster.
            if (isMaster)
            {
                activationTrigger.OnTriggerEnterCallback -= OnActivationTriggerEnter;
                activationTrigger.OnTriggerExitCallback -= OnActivationTriggerExit;
            }
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            activationTrigger.OnTriggerEnterCallback += OnActivationTriggerEnter;
            activationTrigger.OnTriggerExitCallback += OnActivationTriggerExit;
        }

        protected override void OnGeometryAcquired(ActorGeometry geometry)
        {
            base.OnGeometryAcquired(geometry);
            _hazardGeometry = geometry as ValhallaHazardGeometry;
        }

        protected override void OnMatchStateChange(MatchManager.State state)
        {
            base.OnMatchStateChange(state);

            switch (state)
            {
                case MatchManager.State.PLAY:
                    Activate(null);
                    break;

                case MatchManager.State.END:
                    // At match end, the trigger is disabled, every coroutine is cancelled and the
                    // spawn flag reset, and then progress ramps down from wherever it stood.
                    activationTrigger.gameObject.SetActive(false);
                    StopAllCoroutines();
                    _spawningMinion = false;
                    _activatingRoutine = StartCoroutine(_ActivatingRoutine(false));
                    break;
            }
        }

        private void OnActivationTriggerEnter(Collider other)
        {
            // An enter from a collider already counted is ignored, so it is never counted twice.
            if (_triggerColliders.Contains(other))
                return;

            if (PhysicsUtils.CheckColliderAgainstMask(other, activationTriggerMask))
            {
                if (PhysicsUtils.IsPlayerCollision(other, out PlayerCollision playerCollision))
                {
                    // Only the first player restarts the ramp. The new coroutine continues from
                    // the current progress rather than from 0.
                    if (_triggerColliders.Count == 0)
                    {
                        if (_activatingRoutine != null)
                            StopCoroutine(_activatingRoutine);
                        _activatingRoutine = StartCoroutine(_ActivatingRoutine(true));
                    }

                    _triggerColliders.Add(other);
                }
            }
        }

        private void OnActivationTriggerExit(Collider other)
        {
            // Colliders that were never counted, or were cleared by SpawnMinion, are ignored on
            // exit.
            if (!_triggerColliders.Contains(other))
                return;

            if (PhysicsUtils.CheckColliderAgainstMask(other, activationTriggerMask))
            {
                if (PhysicsUtils.IsPlayerCollision(other, out PlayerCollision playerCollision))
                {
                    _triggerColliders.Remove(other);
                    if (_triggerColliders.Count == 0)
                    {
                        if (_activatingRoutine != null)
                            StopCoroutine(_activatingRoutine);
                        _activatingRoutine = StartCoroutine(_ActivatingRoutine(false));
                    }
                }
            }
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch(eventId)
            {
                case e_mapRim:
                    if(Geometry != null)
                        ((HazardGeometry)Geometry).ShowMapRim = (data as BoolEventData).value;
                    break;

                case e_activate:
                    _Activate((data as BoolEventData).value);
                    break;

                case e_spawnMinion:
                    _SpawnMinion();
                    break;
            }
        }

        public IEnumerator _ActivatingRoutine(bool activate, float delay = 0f)
        {
            // An upward ramp waits here while a minion is alive or spawning, and the e_activate
            // event is not sent until then.
            if (activate && (_minion != null || _spawningMinion))
            {
                while (_minion != null || _spawningMinion)
                    yield return null;
            }

            _controlEventsChannel.TriggerEvent(e_activate, activate ? BoolEventData.c_True : BoolEventData.c_False);
            float time = 0;
            // The duration scales with the distance left. For example, at progress 0.4 with
            // spawnerActivationTime 5, the ramp up takes (1 - 0.4) * 5 = 3 s; going down from 0.4
            // with spawnerDeactivationTime 3 takes 1.2 s. A zero duration skips the loop.
            float lerpTime = activate ? (1 - _activationProgress) * _hazardParams.spawnerActivationTime : _activationProgress * _hazardParams.spawnerDeactivationTime;
            float initialProgress = _activationProgress;
            float targetProgress = activate ? 1 : 0;

            while (time < lerpTime)
            {
                float t = time / lerpTime;
                _activationProgress = Mathf.Lerp(initialProgress, targetProgress, t);

                time += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, because the last loop step leaves t just below 1.
            _activationProgress = activate ? 1f : 0f;

            // A spawn starts only when an upward ramp finishes and no minion exists.
            if (activate && _minion == null)
            {
                _spawningMinion = true;
                StartCoroutine(SpawnMinion());
            }
        }

        private IEnumerator SpawnMinion()
        {
            if(showMapRimWhenActivated)
                _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);

            // Players already inside stop being counted and must re-enter the trigger to start a
            // new activation.
            _triggerColliders.Clear();
            _controlEventsChannel.TriggerEvent(e_spawnMinion, null);
            yield return new WaitForSeconds(_hazardParams.spawnDelay);

            // The minion prefab is looked up by its asset name.
            var minionPrefab = GameObjectsLibrary.GetObject(minion.name);
            // _minion is set only after spawnDelay seconds, so during that delay a new activation
            // waits on the spawning flag instead.
            _minion = _spawner.AddMinion(minionPrefab, transform.position, transform.rotation, null);
            _spawningMinion = false;

            // The damage area switches on 0.1 s after the minion is added and stays on for 0.3 s.
            yield return new WaitForSeconds(0.1f);

            spawnDamageArea.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            spawnDamageArea.gameObject.SetActive(false);
        }

        private void OnMinionRemoved(BaseMinion minion)
        {
            // Re-enables the trigger that END may have disabled, and hides the map rim if it was
            // shown.
            activationTrigger.gameObject.SetActive(true);
            if(showMapRimWhenActivated)
                _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
        }

        private void _Activate(bool activate)
        {
            if(_hazardGeometry)
                _hazardGeometry.Activate(activate);
        }

        private void _SpawnMinion()
        {
            if (_hazardGeometry)
                _hazardGeometry.SpawnMinion();
        }

        public float GetBossCooldown()
        {
            return _hazardParams.bossActivationCooldown;
        }

        public void Play()
        {
            if (_activatingRoutine != null)
                StopCoroutine(_activatingRoutine);
            // Skips the ramp and spawns straight away. The coroutine is stored so that a later
            // trigger enter or exit stops it.
            _activatingRoutine = StartCoroutine(SpawnMinion());
        }

        public void Stop()
        {
            // Cancels every coroutine, including a pending spawn, then hides the damage area and
            // kills minions through the spawner.
            StopAllCoroutines();
            _spawningMinion = false;
            spawnDamageArea.gameObject.SetActive(false);
            _spawner.KillMinions();
        }

        public bool IsReadyToUse()
        {
            // The hazard is ready only when the spawner has no minions.
            return _spawner.GetMinionCount() == 0;
        }
    }
}
