/*
 * Healing totem for the Frost Guardian. It is built like the Corrupted Guardian totem, but its
 * health and heal values are set on each instance by the defend behaviour. The master finds the
 * owner among all minions by owner id, starts at maxHP and takes damage through its receiver and
 * modifier stack. After spawnTime it heals the owner by healTickAmount every healTickInterval
 * until destroyed. Other instances show the spawn, heal and death effects. A static counter of
 * live instances caps spawning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class FrostGuardianTotemActor : TargetableActor
    {
        [Header("Parameters")]
        public float spawnTime = 0.5f;
        /// <summary>
        /// These defaults are replaced by _TotemSetup when the totem is spawned through the defend
        /// behaviour.
        /// </summary>
        public float maxHP = 100f;
        public float healTickInterval = 10f;
        public float healTickAmount = 200f;
        
        [Header("References")]
        public DamageReceiver damageReceiver;
        public GameFxAssetReference heal;

        /// <summary>
        /// The owner can be any BaseMinion and is healed through Heal rather than HealTick.
        /// </summary>
        private BaseMinion _ownerGuardian;
        private CorruptedGuardianTotemGeometry _totemGeometry;
        private GameFxManager.PlayFxData _bulbFxData;

        public const ushort c_healTick = 4;

        /// <summary>
        /// Separate from CorruptedGuardianTotemActor.TotemCount, because each class has its own
        /// static. Raised in Awake and lowered in OnDestroy.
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

            _ownerGuardian = BaseMinion.allMinions.Find(m => m.Id == ownerId);
            _totemGeometry = Geometry as CorruptedGuardianTotemGeometry;
            _bulbFxData = new GameFxManager.PlayFxData(ownerId, new Vector3[1]);

            // maxHP is read here, so values copied by the spawn callback only take effect if they
            // are set before OnStartMaster.
            HitPoints = maxHP;

            // Modifier Stack callbacks
            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += OnDamageReceived;
            
            StartCoroutine(_SpawnRoutine());
            
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // Only the master takes damage.
            damageReceiver.gameObject.SetActive(false);
            // Setting owner for slave
            if (_ownerGuardian == null)
            {
                _ownerGuardian = BaseMinion.allMinions.Find(m => m.Id == ownerId);
            }

            if (_totemGeometry == null)
            {
                _totemGeometry = Geometry as CorruptedGuardianTotemGeometry; }
            
            
            _bulbFxData ??= new GameFxManager.PlayFxData(ownerId, new Vector3[1]);

            _totemGeometry.PlaySpawnFx();
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                case e_damageReceived:
                    // For example, 25 of 100 shows 0.25.
                    _totemGeometry.lifebar.UpdateLevel(_hitPoints / maxHP);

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
                    // No heal effect is shown once the totem or its owner is dead.
                    if (_hitPoints <= 0f || _ownerGuardian.HitPoints <= 0f)
                    {
                        return;
                    }

                    _bulbFxData.data[0] = _totemGeometry.healFxStartPos.position;
                    _bulbFxData.targetId = (int)ownerId.Value;
                    GameManagers.Fx.Play(FxTarget.Local, heal, _bulbFxData, out _);
                    break;
            }
            
        }

        /// <summary>
        /// Applies the full damage with no reduction; returns the amount applied.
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
        /// With the defaults, the first heal of 200 lands 10 seconds after the receiver turns on,
        /// which is 10.5 seconds after the routine starts.
        /// </summary>
        private IEnumerator _SpawnRoutine()
        {
            yield return new WaitForSeconds(spawnTime);

            damageReceiver.gameObject.SetActive(true);

            while (_hitPoints > 0f)
            {
                yield return new WaitForSeconds(healTickInterval);
                _controlEventsChannel.TriggerEvent(c_healTick);
                _ownerGuardian.Heal(healTickAmount);
            }
        }

        #endregion
    }
}
