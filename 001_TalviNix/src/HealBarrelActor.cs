/*
 * Runs a heal barrel owned by the boss and configured from repair-bot gadget parameters. After
 * spawning it slides away from the map edge. It can be shot down, and it heals the boss when the
 * boss touches it or hits it with a rage or secondary attack. The master holds health, collection
 * and destruction: it wires the damage receivers, trigger relay and modifier stack to its handlers
 * and broadcasts results as control events. _OnControlEvent then plays hit, death and heal effects
 * and drives HealBarrelGeometry, while slaves only show the scale-up and keep the main receiver
 * and relay off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    public class HealBarrelActor : TargetableActor
    {
        /// <summary>
        /// Name used to look up BossGadgetParams_RepairBots in the match parameters.
        /// </summary>
        public Assets.DataAssetReference      parameters;
        public float                          spawnTime             = 0.5f;
        /// <summary>
        /// How far inside the nav mesh edge the barrel is pulled after spawning; see _SpawnRoutine.
        /// </summary>
        public float                          minMapEdgeDistance    = 15.0f;
        [Header("References")]
        public DamageReceiver                 damageReceiver;
        /// <summary>
        /// Second receiver through which the boss's own special attacks collect the barrel instead
        /// of damaging it.
        /// </summary>
        public DamageReceiver                 damageReceiverBossSpecial;
        public TriggerRelay                   triggerRelay;
        public GameObject                     damagePrefab;
        public GameFxAssetReference           heal;
        public GameFxAssetReference           hit;
        public GameFxAssetReference           explode;
        [Header("Parameters")]
        public LayerMask                      bossLayer;
        
        private BossGadgetParams_RepairBots   _botParams;
        private BossAvatarState               _bAs;
        private HealBarrelGeometry            _barrelGeometry;
        
        private Vector3                       _refVel;
        private bool                          _barrelGathered;
        
        /// <summary>
        /// Control event raised when the boss collects the barrel; it carries no data.
        /// </summary>
        private const ushort                  e_healGiven = 5;

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            if (_botParams == null)
            {
                _botParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RepairBots;
            }

            if (_barrelGeometry == null)
            {
                _barrelGeometry = Geometry as HealBarrelGeometry;
            }
            
            // The owner's avatar state is the boss whose hit points the barrel restores.
            _bAs = PlayerEntity.GetPlayerEntity(ownerId).AvatarState as BossAvatarState;
            HitPoints        = _botParams.barrelHitPoints;

            // Both receivers report this actor as their owner and share its team.
            damageReceiver.OwnerId  = Id;
            damageReceiver.TeamId   = _actorAttackTarget.GetTeamId();
            damageReceiver.OnDamageReceivedCallback += OnDamageReceived;
            damageReceiverBossSpecial.OwnerId  = Id;
            damageReceiverBossSpecial.TeamId   = _actorAttackTarget.GetTeamId();
            damageReceiverBossSpecial.OnDamageReceivedCallback += OnDamageReceivedBossSpecial;

            // The relay reports contacts for collection; damage arriving through the modifier
            // stack is also routed to OnDamageReceived.
            triggerRelay.OnTriggerEnterCallback += OnRelayTriggerEnter;
            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += OnDamageReceived;

            StartCoroutine(_SpawnRoutine());
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            if (_botParams == null)
            {
                _botParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RepairBots;
            }
            
            if (_barrelGeometry == null)
            {
                _barrelGeometry = Geometry as HealBarrelGeometry;
            }

            // Slaves switch off the main damage receiver and the relay.
            damageReceiver.gameObject.SetActive(false);
            triggerRelay.gameObject.SetActive(false);
            _hitPoints = _botParams.barrelHitPoints;
            _barrelGeometry.Spawn();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private IEnumerator _SpawnRoutine()
        {
            var t = 0f;

            // Horizontal direction from the world origin out to the barrel, since both points
            // share the barrel's height.
            var dir       = (transform.position.WithY(transform.position.y) - Vector3.zero.WithY(transform.position.y)).normalized;
            // A nav mesh ray along that line, spanning minMapEdgeDistance on each side, finds a
            // nearby edge, and the target is then minMapEdgeDistance back toward the origin. A
            // barrel at (40,0,0) with a distance of 15 casts from (25,0,0) to (55,0,0); an edge at
            // (50,0,0) gives a target of (35,0,0). Without a hit the barrel stays put.
            var targetLerpPos = NavMesh.Raycast
                                (transform.position - minMapEdgeDistance * dir, transform.position + minMapEdgeDistance * dir, out var hit, NavMesh.AllAreas) 
                                    ? hit.position - dir * minMapEdgeDistance
                                    : transform.position;
            
            while (t < spawnTime)
            {
                t += Time.deltaTime;
                
                yield return new WaitForEndOfFrame();

                // SmoothDamp uses half of spawnTime as its smooth time, so the barrel is mostly
                // there when the loop ends; _refVel carries the velocity between frames.
                transform.position =  Vector3.SmoothDamp(transform.position, targetLerpPos, ref _refVel, spawnTime * 0.5f);
            }
            
            // Only now can the barrel be hit or collected through these two.
            damageReceiver.gameObject.SetActive(true);
            triggerRelay.gameObject.SetActive(true);
        }

        private void OnRelayTriggerEnter(Collider collider)
        {
            // Exactly zero hit points counts as destroyed here.
            if (_barrelGathered || _hitPoints == 0) return;
            
            if (PhysicsUtils.CheckColliderAgainstMask(collider,bossLayer))
            {
                HealBoss();
            }
        }

        private void HealBoss()
        {
            // Flagged first so that further contacts or hits are ignored.
            _barrelGathered = true;
            _controlEventsChannel.TriggerEvent(e_healGiven);
            DestroyActor(0.1f);
            // The heal is applied directly to the boss avatar, not through an event.
            _bAs.HitPoints += _botParams.barrelHeal;
        }
        
        /// <summary>
        /// Shared by the main receiver and the modifier stack. It plays the hit reaction without an
        /// attacker id and returns the damage unchanged.
        /// </summary>
        private float OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            if (_barrelGathered || _hitPoints == 0) return damage;
            GeometryDamageReceived(EntityId.Invalid);
            HitPoints -= damage;
            return damage;
        }
        
        private float OnDamageReceivedBossSpecial(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            if (_barrelGathered || _hitPoints == 0) return damage;
            // The boss's rage or secondary attack on this receiver collects the barrel. Any other
            // hit here is swallowed, since 0 is returned.
            if (attackerId == PlayerEntity.bossPlayer.Id && (type == DamageType.RageAttack || type == DamageType.SecondaryAttack))
            {
                HealBoss();
            }
            return 0;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_hitPoints:
                    // The lifebar takes the fraction of barrelHitPoints that is left.
                    _barrelGeometry.lifebar.UpdateLevel(_hitPoints/_botParams.barrelHitPoints);
                    // The hit effect and the sinking death play locally on each copy that handles
                    // the event; only the master turns off the receiver and destroys the actor.
                    if (_hitPoints <= 0)
                    {
                        GameManagers.Fx.Play(FxTarget.Local, (int)hit,new GameFxManager.PlayFxData(ownerId,new []{transform.position}),out var _);
                        
                        _barrelGeometry.Death();
                        if (isMaster)
                        {
                            damageReceiver.gameObject.SetActive(false);
                            DestroyActor(0.5f);
                        }
                    }
                    break;
                case e_healGiven:
                    GameManagers.Fx.Play(FxTarget.Local, (int)heal,new GameFxManager.PlayFxData(ownerId,new []{transform.position}),out var _);
                    // Only the boss's controlling human player sees the heal number, with the heal
                    // amount truncated to int.
                    if (PlayerEntity.bossPlayer.isController && !PlayerEntity.bossPlayer.character.RoomPlayer.IsBot())
                    {
                        var data2 = new GameFxManager.PlayFxData(ownerId, new[] {transform.position}, null, new GameFxManager.DamageFxData(), -1);
                        data2.dmgData.dmgType = (int)DamageType.Heal;
                        data2.dmgData.damage  = (int) _botParams.barrelHeal;
                        GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.damageNumbers,data2,out var _);
                    }
                    break;
            }
        }

        /// <summary>
        /// Spawns the damage prefab under the barrel as a boss-owned minion hit that deals
        /// barrelExplosionDamage and gives no rage. It then removes the prefab after three physics
        /// steps, which gives its trigger that long to act.
        /// </summary>
        private IEnumerator _Explode()
        {
            if (damagePrefab)
            {
                GameManagers.Fx.Play(FxTarget.Everyone,(int) explode,new GameFxManager.PlayFxData(Id,new []{transform.position}),out var _);
                var dt = Instantiate(damagePrefab, transform);
                var dtt = dt.GetComponent<DamageTrigger>();
                if (dtt !=null && BossPlayer.instance)
                {
                    dtt.Owner            = BossPlayer.instance.Id;
                    dtt.TeamId           = _actorAttackTarget.GetTeamId();
                    dtt.OwnerAvatarState = _bAs;
                    dtt.damageType       = DamageType.Minion;
                    dtt.damage           = (int)_botParams.barrelExplosionDamage;
                    dtt.rage             = 0;
                }
                
                yield return new WaitForFixedUpdate ();
                yield return new WaitForFixedUpdate ();
                yield return new WaitForFixedUpdate ();

                Destroy(dt);
            }
        }
    }
}
