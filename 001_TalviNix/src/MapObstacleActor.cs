/*
 * Destructible map obstacle with hit points and a respawn timer. The master routes damage into
 * OnReceiveDamage; at 0 HP it sets Dead, runs _Death and starts _MasterRespawnRoutine, which
 * brings the obstacle back after respawnTime. On other copies state arrives as control events and
 * drives the same _Death or _Respawn. Those methods switch the visuals and blocker on every copy,
 * but collision, the navmesh obstacle and HP only on the master. A "ResReq" event rebroadcasts the
 * state half a second later.
 */
using System.Collections;
using Bolt;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    public class MapObstacleActor : TargetableActor
    {

        [Header("References")]
        public DamageReceiver damageReceiver;
        public Collider damageReceiverCollider;

        public GameObject blocker;
        public GameObject navMeshObstacle;

        public DamageTrigger optionalDamageTrigger;
        public int teamId;

        [Header("Parameters")]
        public float startingHp = 1000;
        public float respawnTime = 30;

        [Space]
        public DataAssetReference parameters;

        /// <summary>
        /// This class's own event id for resynced state, handled exactly like e_state.
        /// </summary>
        private const int e_resyncState = 20;


        public override void OnStartMaster()
        {
            base.OnStartMaster();


            damageReceiver.OnDamageReceivedCallback += OnReceiveDamage;
            damageReceiver.OnModifierAddedCallback += _AddModifierHandler;

            damageReceiver.TeamId = teamId;
            damageReceiver.OwnerId = this.Id;

            // Sets the field directly rather than going through the HitPoints property.
            _hitPoints = startingHp;

            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);

            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += OnReceiveDamage;

            if (optionalDamageTrigger)
            {
                // The trigger's team follows the owning player's team when that player is found,
                // otherwise teamId.
                var owner = Entity.FindEntityObject<PlayerEntity>(ownerId);
                if (owner != null)
                {
                    optionalDamageTrigger.TeamId = owner.AvatarState.player.character.RoomPlayer.TeamId;
                }
                else
                {
                    optionalDamageTrigger.TeamId = teamId;
                }
            }
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();

            // Non-master copies keep only visuals: the damage receiver and collider are disabled
            // and the navmesh obstacle is destroyed.
            if (!isMaster)
            {
                damageReceiver.enabled = false;
                damageReceiverCollider.enabled = false;
                Destroy(navMeshObstacle.gameObject);
            }

        }


        private void _OnResyncReq(IEventData obj)
        {
            StartCoroutine(_ResyncRoutine());
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {

            switch (eventId)
            {
                case e_state:
                case e_resyncState:
                    {
                        // Both state ids carry the state as an int; an unchanged value returns
                        // early so _Death or _Respawn don't run again.
                        var state = ((IntEventData)data).value;
                        if (state == (int)_state)
                        {
                            return;
                        }
                        _state = (States)state;
                        if (_state == States.Dead)
                        {
                            _Death();
                        }
                        else
                        {
                            // Any state other than Dead is treated as a respawn.
                            _Respawn();
                        }
                        // Returns so the base class never handles these state events.
                        return;
                    }

                default:
                    {
                        base._OnControlEvent(eventId, data);
                        break;
                    }

            }

            switch (eventId)
            {
                // The bar shows HP against startingHp, e.g. 250 of 1000 gives 0.25.
                case e_hitPoints:
                    {
                        ((MapObstacleGeometry)Geometry).lifebar.UpdateLevel(HitPoints / startingHp);
                        break;
                    }
            }

        }

        public float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // Hits on a dead obstacle do nothing and report 0.
            if (State == States.Dead)
            {
                return 0;
            }


            GeometryDamageReceived(owner);

            // HP isn't clamped: 100 HP taking 150 drops to -50, and the full 150 is returned.
            HitPoints -= value;
            if (HitPoints <= 0)
            {
                State = States.Dead;
                _Death();
                StartCoroutine(_MasterRespawnRoutine());

            }

            return value;
        }

        protected virtual void _Death()
        {
            ((MapObstacleGeometry)Geometry).Die();
            blocker.SetActive(false);

            if (isMaster)
            {
                ModifierStack.RemoveAllModifiers();
                damageReceiver.enabled = false;
                damageReceiverCollider.enabled = false;
                navMeshObstacle.gameObject.SetActive(false);
            }

        }

        protected virtual void _Respawn()
        {
            ((MapObstacleGeometry)Geometry).Respawn();
            blocker.SetActive(true);

            if (isMaster)
            {
                HitPoints = startingHp;
                damageReceiver.enabled = true;
                damageReceiverCollider.enabled = true;
                navMeshObstacle.gameObject.SetActive(true);
            }

        }

        protected override void OnDestroy()
        {
            // Unregisters before base teardown, and only if the events manager still exists.
            if (GameManagers.Events)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            }

            base.OnDestroy();
        }

        IEnumerator _MasterRespawnRoutine()
        {
            _Death();

            // A negative respawnTime means no respawn: -5 destroys the actor after 5 s.
            if (respawnTime < 0)
            {
                DestroyActor(Mathf.Abs(respawnTime));
                yield break;
            }

            yield return new WaitForSeconds(respawnTime);
            // After the wait the obstacle becomes Alive again, and _Respawn restores HP and
            // collision on the master.
            State = States.Alive;

            _Respawn();
        }

        IEnumerator _ResyncRoutine()
        {
            // This wait uses scaled time, unlike the minion's real-time resync.
            yield return new WaitForSeconds(0.5f);
            _controlEventsChannel.TriggerEvent(e_resyncState, new IntEventData((int)State));
        }

        protected override void OnDestroyActor()
        {
            // Unhooks the damage callbacks added in OnStartMaster.
            base.OnDestroyActor();

            damageReceiver.OnDamageReceivedCallback -= OnReceiveDamage;
            damageReceiver.OnModifierAddedCallback -= _AddModifierHandler;
        }

    }

}
