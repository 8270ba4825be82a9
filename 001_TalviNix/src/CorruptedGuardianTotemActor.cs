/*
 * Healing totem spawned by the Corrupted Guardian. On the master it finds its owner guardian by
 * owner id, takes its hit points and heal settings from the guardian's parameters, and takes
 * damage through its receiver and modifier stack. After a short spawn delay it heals the guardian
 * every healTickInterval until it dies. Other instances only show the spawn, heal and death
 * effects. A static counter tracks live totems so the guardian can wait until none remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class CorruptedGuardianTotemActor : TargetableActor
    {
        [Header("Parameters")]
        public float spawnTime = 0.5f;
        
        [Header("References")]
        public DamageReceiver damageReceiver;
        public GameFxAssetReference heal;

        private CorruptedGuardianMinionActor _ownerGuardian;
        private CorruptedGuardianParameters _cGuardParam;
        private CorruptedGuardianTotemGeometry _totemGeometry;
        private GameFxManager.PlayFxData _bulbFxData;

        public const ushort c_healTick = 4;

        /// <summary>
        /// Counts every live instance across the game: raised in Awake and lowered in OnDestroy.
        /// CorruptedGuardianAttack waits for it to reach zero before casting again.
        /// </summary>
        public static int TotemCount { get; protected set; }

        protected override void Awake()
        {
            TotemCount++;
            base.Awake();
        }

        protected override void OnDestroy()
        {
            TotemCount--;
            base.OnDestroy();
        }

        #region Runtime

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            damageReceiver.OwnerId = Id;

            // Subscribe to damage event
            damageReceiver.OnDamageReceivedCallback += OnDamageReceived;
            damageReceiver.OnModifierAddedCallback += _AddModifierHandler;

            // Expects the owner to be in allMinions already; the totem is spawned with the
            // guardian's Id as its owner.
            _ownerGuardian = BaseMinion.allMinions.Find(m => m.Id == ownerId) as CorruptedGuardianMinionActor;
            _cGuardParam = _ownerGuardian.Parameters as CorruptedGuardianParameters;
            _totemGeometry = Geometry as CorruptedGuardianTotemGeometry;
            _bulbFxData = new GameFxManager.PlayFxData(ownerId, new Vector3[1]);

            // Defaults to 40 hit points.
            HitPoints = _cGuardParam.totemHp;

            // Modifier Stack callbacks
            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += OnDamageReceived;
            
            StartCoroutine(_SpawnRoutine());
            
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // Copies that are not the master never take damage directly.
            damageReceiver.gameObject.SetActive(false);
            // Setting owner for slave
            if (_ownerGuardian == null)
            {
                _ownerGuardian = BaseMinion.allMinions.Find(m => m.Id == ownerId) as CorruptedGuardianMinionActor;
            }

            if (_totemGeometry == null)
            {
                _totemGeometry = Geometry as CorruptedGuardianTotemGeometry; }
            
            if (_cGuardParam == null)
            {
                _cGuardParam = _ownerGuardian.Parameters as CorruptedGuardianParameters; }
            
            _bulbFxData ??= new GameFxManager.PlayFxData(ownerId, new Vector3[1]);

            _totemGeometry.PlaySpawnFx();
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                case e_damageReceived:
                    // The lifebar ratio uses totemHp, so 10 of 40 shows 0.25.
                    _totemGeometry.lifebar.UpdateLevel(_hitPoints / _cGuardParam.totemHp);

                    if (_hitPoints <= 0f)
                    {
                        _totemGeometry.PlayDeathFx();

                        // Every instance plays the death effect. Only the master turns off the
                        // receiver and destroys the actor, 0.4 seconds later.
                        if (isMaster)
                        {
                            damageReceiver.gameObject.SetActive(false);
                            DestroyActor(.4f);
                        }

                        return;
                    }
                    break;
                case c_healTick:
                    // No heal effect is shown once the totem or its guardian is dead.
                    if (_hitPoints <= 0f || _ownerGuardian.HitPoints <= 0f)
                    {
                        return;
                    }

                    _bulbFxData.data[0] = _totemGeometry.healFxStartPos.position;
                    _bulbFxData.targetId = (int)ownerId.Value;
                    // Local-only effect from the totem's heal point toward the owner, played by
                    // each instance that handles the event.
                    GameManagers.Fx.Play(FxTarget.Local, heal, _bulbFxData, out _);
                    break;
            }
            
        }

        /// <summary>
        /// Applies the full damage with no reduction and triggers the geometry's damage reaction.
        /// Returns the amount applied.
        /// </summary>
        protected float OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            HitPoints -= damage;
            GeometryDamageReceived(EntityId.Invalid);
            return damage;
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();

            damageReceiver.OnDamageReceivedCallback -= OnDamageReceived;
            damageReceiver.OnModifierAddedCallback -= _AddModifierHandler;
        }

        /// <summary>
        /// The receiver turns on only after spawnTime, so the totem cannot be hit while it spawns.
        /// With the defaults it then heals 20 hit points every second while it lives.
        /// </summary>
        private IEnumerator _SpawnRoutine()
        {
            yield return new WaitForSeconds(spawnTime);

            damageReceiver.gameObject.SetActive(true);

            while (_hitPoints > 0f)
            {
                yield return new WaitForSeconds(_cGuardParam.healTickInterval);
                _controlEventsChannel.TriggerEvent(c_healTick);
                _ownerGuardian.HealTick(_cGuardParam.healPerTick);
            }
        }

        #endregion
    }
}
