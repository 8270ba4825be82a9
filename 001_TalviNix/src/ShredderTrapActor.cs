/*
 * Runs a deployable shredder trap. On the master it first rolls forward along the nav mesh. It
 * stops when it meets a wall or an enemy, takes damage, or runs out of travel time, then bursts
 * into a blast. After that it loops between waiting for an enemy in range and spinning a damage
 * trigger. A second coroutine watches the distance to the owning avatar, shows when the owner is
 * too far away and dismantles the trap after a grace period. The master reports each phase as a
 * control event, and _OnControlEvent turns those events into visuals on ShredderTrapGeometry for
 * every peer, while resync requests replay the turret and rotor state for clients that missed
 * events.
 */
using System.Collections;
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    #region Definitiion

    public class ShredderTrapActor : TargetableActor, IAttackingActor, IFeeingActor
    {
        /// <summary>
        /// Control event ids sent by the master and handled in _OnControlEvent; they share that
        /// switch with base ids such as e_hitPoints and e_state, so they must not take the same
        /// values.
        /// </summary>
        private const ushort e_travelEnd    = 20;    
        private const ushort e_attackStart  = 21;   
        private const ushort e_attackEnd    = 22;
        private const ushort e_powersStatus = 23;  
        private const ushort e_resyncState = 41;

        public LayerMask travelMaskWalls;   
        /// <summary>
        /// Colliders on this layer set are gathered around the rolling trap, and each one is passed
        /// to _OnTravelTriggerEnter.
        /// </summary>
        public LayerMask travelMaskEntity;
        
        public GameFxAssetReference  travelHitFx;      
        public GameFxAssetReference  sliceHitFx;       
        
        public DataAssetReference    shredderAbilityParamAsset;       
        
        [Header("Parameters")]    

        public float spawnTime = 0.3f;
        public float activationTime = 0.7f;
        /// <summary>
        /// Seconds between round-robin target checks while the trap waits; each check tests only
        /// one target.
        /// </summary>
        public float rangeCheckInterval = 0.33f;
        /// <summary>
        /// Seconds between owner-distance checks once _activationInbound is set; before that the
        /// check runs every frame.
        /// </summary>
        public float powerCheckInterval = 0.2f;
        
        [Space]
        [Header("References")] 
        public NavMeshAgent    travelAgent;    
        public ObjectPool      travelExplosionFlak;
        
        [Space] 
        public DamageTrigger   damageTrigger;
        public GameObject      blocker;
        public GameObject      blockerTravel;

        public float AttackSpeedMultiplier { get; set; }
        public float AttackDamageMultiplier { get; set; }

        public float MovementSpeedMultiplier { get; set; }
        /// <summary>
        /// Nonzero means the trap is rooted: the travel loop then sets the agent velocity to zero
        /// instead of moving it.
        /// </summary>
        public int   MovementRootFlags       { get; set; }


        public DamageReceiver   damageReceiver;
    
    
        private AbilityItemParams_Shredder _shredParams    = null;
        public  AbilityItemParams_Shredder ShredderParameters => _shredParams;
        private ShredderTrapGeometry       _geo;
        
        private Coroutine            _lifetimeRoutine;
        private Coroutine            _powerLossRoutine;
        
        
        private AbilityItemEffect_Shredder      _abilityEffect;
        private AvatarState                     _owner;
        /// <summary>
        /// Set once travel should stop (wall, enemy, damage or owner too far); it also slows the
        /// power check to its interval and lets resync replies go out.
        /// </summary>
        private bool         _activationInbound;
        /// <summary>
        /// True once an enemy has been found in range for the current attack cycle; reset at the
        /// start of each cycle and sent in resync replies.
        /// </summary>
        private bool         _trapTriggered;
        private float        _triggerSqRange;
        /// <summary>
        /// Round-robin cursor into _targetsCollection; it is advanced before use, so with three
        /// targets the first check reads index 1.
        /// </summary>
        private int          _nextTargetIdx;
        private int          _ownerTeamId;
        private Vector3      _travelDirection;
        
        private TargetManager.AttackTargetsCollection _targetsCollection;

        /// <summary>
        /// Master-side setup: reads the shredder parameters from the owner's ability item effect,
        /// then wires the damage trigger and receiver and starts both coroutines. The parameters
        /// are read first because hit points, ranges and both coroutines depend on them.
        /// </summary>
        public override void OnStartMaster()
        {
            base.OnStartMaster();

            MovementSpeedMultiplier = 1.0f;
            AttackSpeedMultiplier   = 1.0f;
            AttackDamageMultiplier  = 1.0f;

            _owner = PlayerEntity.GetPlayerEntity(ownerId).AvatarState;
            
            _abilityEffect = _owner.ItemEffects[((HeroAvatar) _owner.avatar).AbilityItem.id] as AbilityItemEffect_Shredder;;
            _shredParams   = _abilityEffect.GetGadgetParams() as AbilityItemParams_Shredder;

            _ownerTeamId = _owner.player.character.RoomPlayer.TeamId;

            _travelDirection = transform.forward;

            _hitPoints = _shredParams.turretHitPoints;
            
            damageTrigger.rage            = 0;
            damageTrigger.Owner           = Id;
            damageTrigger.TeamId          = AttackTarget.GetTeamId();
            damageTrigger.OwnerAvatarState= _owner;
            damageTrigger.damageType      = DamageType.Minion;
            damageTrigger.DamageEvent     += _GetOnDamageEventHandler(sliceHitFx);
            
            damageReceiver.OwnerId                   = Id;
            damageReceiver.TeamId                    = _ownerTeamId;
            damageReceiver.OnModifierAddedCallback   += _AddModifierHandler;
            damageReceiver.OnDamageReceivedCallback  += _OnDamageReceived;

            _targetsCollection = GameManagers.Targeting.GetTargetCollection(_shredParams.enemyAffiliation);
            // Squared so _CheckNextTargetInRange can compare against squared distances without a
            // square root; a range of 3 gives 9.
            _triggerSqRange    = Mathf.Pow(_shredParams.attackTriggerRange, 2f);

            _lifetimeRoutine  = StartCoroutine(_LifetimeRoutine());
            _powerLossRoutine = StartCoroutine(_PowerLossRoutine());
            
            // Register event to handle client misses / pauses    
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
        }
        
        /// <summary>
        /// Peer-side setup: navigation, damage and blocker objects are switched off and only the
        /// visuals run. The owner and parameters are fetched only if they are still unset, and the
        /// parameters are looked up by the asset's name.
        /// </summary>
        public override void OnStartSlave()
        {
            base.OnStartSlave();

            _geo = Geometry as ShredderTrapGeometry;
            
            travelAgent.enabled                        = false;
            damageReceiver.gameObject.SetActive(false);
            damageTrigger.gameObject.SetActive(false);
            blocker.gameObject.SetActive(false);
            blockerTravel.gameObject.SetActive(false);
            
            if (_owner == null)
            {
                _owner = PlayerEntity.GetPlayerEntity(ownerId).AvatarState;
            }

            _geo.UpdateLifebarColor(_owner.player.character.RoomPlayer.Description.color);

            if (_shredParams == null && !string.IsNullOrEmpty(shredderAbilityParamAsset))
            {
                _shredParams = MatchMode.Parameters.GetHeroGadget(shredderAbilityParamAsset.name) as AbilityItemParams_Shredder;;    
            }
        }

        /// <summary>
        /// Accepts a collider only if it is on the entity mask and has a DamageReceiverCollider
        /// whose receiver belongs to another team and another owner than this trap. Anything else,
        /// including colliders without that component, returns false.
        /// </summary>
        private bool _OnTravelTriggerEnter(Collider collider)
        {
            if (!PhysicsUtils.CheckColliderAgainstMask(collider,travelMaskEntity)) return false;

            DamageReceiver   foundReceiver = null;
            DamageReceiverCollider receiverCollider = collider.GetComponent<DamageReceiverCollider>();
            if (receiverCollider)
            {
                foundReceiver = receiverCollider.receiver;
                if ((foundReceiver.TeamId == damageReceiver.TeamId) || (ownerId == foundReceiver.OwnerId)) return false;
                else return true;
            }
            
            return false;
        }

        /// <summary>
        /// Receiver callback: once hit points are at zero, further hits are ignored and report 0
        /// damage. Otherwise the hit lowers HitPoints, plays the geometry reaction and ends travel
        /// early, so the trap deploys where it was hit.
        /// </summary>
        private float _OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            if (_hitPoints <= 0.0f) return 0.0f;

            HitPoints -= damage;
            GeometryDamageReceived(attackerId);
            _activationInbound = true;

            return damage;
        }
        
        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            State = States.Dead;
        }


        /// <summary>
        /// Master lifecycle: spawn delay, travel, deployment blast, then a loop of wait-for-target,
        /// attack and cooldown that runs until the state becomes Dead.
        /// </summary>
        private IEnumerator _LifetimeRoutine()
        {
            yield return new WaitForSeconds(spawnTime);
            
            damageReceiver.gameObject.SetActive(true);
            blockerTravel.SetActive(true);
            travelAgent.enabled = true;
            
            var   hitMaskToggle = false;
            // Fixed buffer for OverlapSphereNonAlloc; at most seven nearby colliders are looked at
            // per check.
            var   colliders     = new Collider[7];
            float travelTimeLeft = _shredParams.maxTravelTime;
            
            while (!_activationInbound && travelTimeLeft > 0.0f)
            {
                // NavMesh.Raycast returns true when the nav mesh is blocked within
                // travelMinDistance ahead, so the trap stops before rolling into a wall.
                if (NavMesh.Raycast(transform.position, transform.position + _travelDirection * _shredParams.travelMinDistance, out var hitInfo, NavMesh.AllAreas))
                {
                    // Hit a wall
                    _activationInbound = true;
                    break;
                }
                
                // Velocity is set every frame and travel speed is scaled by AttackSpeedMultiplier.
                // A rooted trap gets zero velocity, but its travel time still runs down.
                travelAgent.velocity    = MovementRootFlags == 0 ? _travelDirection * AttackSpeedMultiplier * _shredParams.travelSpeed : Vector3.zero;
                travelTimeLeft         -= Time.deltaTime;
            
                yield return null;
                // Damage or the power routine may have set the flag during the frame; the loop
                // condition then ends travel.
                if (_activationInbound) continue;
                
                if (hitMaskToggle)
                {
                    _activationInbound = Physics.CheckSphere(transform.position, _shredParams.travelSensorRange, travelMaskWalls);
                    if (_activationInbound) break;
                }
                else
                {
                    var found = Physics.OverlapSphereNonAlloc(transform.position, _shredParams.travelSensorRange, colliders, travelMaskEntity);
                    // Checks colliders from last to first and stops at the first one accepted.
                    for (int i = found - 1; i >= 0; i--)
                    {
                        _activationInbound = _OnTravelTriggerEnter(colliders[i]);
                        if (_activationInbound) break;
                    }
                }
            }
            
            travelAgent.enabled        = false;
            damageReceiver.gameObject.SetActive(true);
            
            // Tells every peer to swap the model to its turret form.
            _controlEventsChannel.TriggerEvent(e_travelEnd, null, -1);
            
            // The blast lands 0.1 s after travel ends, and the rest of activationTime passes
            // before the trap blocks its area; with activationTime 0.7 that is 0.1 + 0.6 seconds.
            yield return new WaitForSeconds(0.1f);
            _SpawnExplosionFlak(transform.position);
            
            yield return new WaitForSeconds(activationTime - 0.1f);
            
            blocker.SetActive(true);
            blockerTravel.SetActive(false);

            // A negative attackDuration makes the trap attack without waiting for a target; its
            // absolute value is still the length of each attack.
            bool infiniteAttack = _shredParams.attackDuration < 0f;
            
            while (_state != States.Dead)
            {
                _trapTriggered = false;
                float rangeCheckTimeLeft = rangeCheckInterval;
                // The countdown adds the interval back instead of resetting, so checks keep an
                // even cadence; with 0.33 s and three targets, each target is checked about once a
                // second.
                while (!_trapTriggered && !infiniteAttack)
                {
                    rangeCheckTimeLeft -= Time.deltaTime;
                    if (rangeCheckTimeLeft <= 0f)
                    {
                        _CheckNextTargetInRange();
                        rangeCheckTimeLeft += rangeCheckInterval;
                    }

                    yield return null;
                    if (_state == States.Dead) yield break;
                }
                
                _controlEventsChannel.TriggerEvent(e_attackStart, null, -1);
                
                float attackTimeLeft = Mathf.Abs(_shredParams.attackDuration); 
                yield return new WaitForSeconds(0.1f);
                var end = false;
                while (attackTimeLeft > 0f)
                {
                    // The rate is read from the curve at attack progress from 0 to 1, and damage
                    // per tick is divided by it: damageTick 10, multiplier 1 and rate 0.5 give 20
                    // damage.
                    damageTrigger.rate   = _shredParams.damageRateCurve.Evaluate(1f - attackTimeLeft / Mathf.Abs(_shredParams.attackDuration));
                    damageTrigger.damage = (int) (_shredParams.damageTick * AttackDamageMultiplier * (1f / damageTrigger.rate));                
                    damageTrigger.gameObject.SetActive(true);

                    yield return null;
                    attackTimeLeft -= Time.deltaTime;

                    // attackEnd goes out when less than 0.1 s remains, so the rotor starts slowing
                    // before the trigger switches off.
                    if (!end && attackTimeLeft < 0.1f)
                    {
                        end = true;
                        _controlEventsChannel.TriggerEvent(e_attackEnd, null, -1);
                    }
                }
                
                damageTrigger.gameObject.SetActive(false);
                
                // Covers attacks that end before the loop sent attackEnd, such as a duration of
                // zero.
                if (!end) _controlEventsChannel.TriggerEvent(e_attackEnd, null, -1);
                yield return new WaitForSeconds(_shredParams.attackCooldown);
                
            }
        }

        /// <summary>
        /// Tests one target per call, moving the cursor round-robin. A target counts if it is on
        /// another team, viable and within range on the XZ plane; height is ignored.
        /// </summary>
        private void _CheckNextTargetInRange()
        {
            if(_targetsCollection.Count == 0) return;
            
            _nextTargetIdx   = (_nextTargetIdx+1) % _targetsCollection.Count;
            AttackTarget t   = _targetsCollection[_nextTargetIdx];
            
            if (t.GetTeamId() != _ownerTeamId && t.IsViable() && VectorMath.V3DeltaSqrMagnitudeXZ(t.GetBallisticPoint(), transform.position) < _triggerSqRange)
            {
                _trapTriggered = true;
            }
        }

        /// <summary>
        /// Watches the owner's distance: every frame before activation, every powerCheckInterval
        /// afterwards. Out of range, it reports power loss and forces activation, and once
        /// powerLossSelfDestructTime has passed since the owner was last in range, it dismantles
        /// the trap and sets it Dead. In range, the grace timer restarts.
        /// </summary>
        private IEnumerator _PowerLossRoutine()
        {
            float maxSqDist        = Mathf.Pow(_shredParams.powerLossRange, 2f);
            
            // Waits one frame before starting the grace timer.
            yield return null;
            
            float powerLossTime   = Time.time;
            // Holds the last power status sent to peers, so each change is sent once. It starts
            // false, so the first in-range check sends True, while starting out of range sends
            // nothing.
            var  powerStatusUpdate = false;

            while (_state != States.Dead)
            {
                float powerCheckTimeLeft = powerCheckInterval;
                if (!_activationInbound)
                {
                    yield return null;
                }
                else
                {
                    while (powerCheckTimeLeft > 0f)
                    {
                        powerCheckTimeLeft -= Time.deltaTime;
                        yield return null;
                        if (_state == States.Dead) yield break;
                    }
                }

                if (VectorMath.V3DeltaSqrMagnitude(transform.position, _owner.transform.position) > maxSqDist)
                {
                    _abilityEffect.SetPowerStatus(false, this);
                    _activationInbound = true;
                    
                    if (Time.time - powerLossTime > _shredParams.powerLossSelfDestructTime)
                    {
                        _abilityEffect.DismantleShredder();
                        _abilityEffect.SetPowerStatus(true, this);
                        State = States.Dead;
                        yield break;
                    }
                    else if (powerStatusUpdate)
                    {
                        powerStatusUpdate = false;
                        _controlEventsChannel.TriggerEvent(e_powersStatus, BoolEventData.c_False);                                
                    }
                }
                else
                {
                    _abilityEffect.SetPowerStatus(true, this);
                    powerLossTime      = Time.time;
                    if (!powerStatusUpdate)
                    {
                        powerStatusUpdate  = true;
                        _controlEventsChannel.TriggerEvent(e_powersStatus, BoolEventData.c_True);                                
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on master and peers: hit point and state events sync values to peers, and each trap
        /// event drives one visual change on the geometry.
        /// </summary>
        protected override void _OnControlEvent(int eventId, IEventData eventData)
        {
            base._OnControlEvent(eventId, eventData);

            switch (eventId)
            {
                case e_hitPoints:
                    if (!isMaster) 
                    {
                        // Peers copy hit points from the event and raise MaxHitPoints when the
                        // value exceeds it, so the bar ratio stays at most 1.
                        _hpEventData = eventData as FloatEventData;
                        _hitPoints = _hpEventData.value;
                        if (MaxHitPoints < _hitPoints)
                        {
                            MaxHitPoints = _hitPoints;
                        }
                    }
                    else if (_hitPoints <= 0f)
                    {
                        // On the master, a hit point event at zero or less sets the actor Dead and
                        // destroys it after 3 seconds.
                        State = States.Dead;
                        DestroyActor(3f);
                    }
                    _geo.UpdateHpBar(HitPoints/MaxHitPoints);

                    break;
                case e_state:
                    var intEventData = eventData as IntEventData;

                    if (!isMaster)
                    {
                        _state           = (States) intEventData.value;
                    }

                    if (_state == States.Dead)
                    {
                        _geo.Die();
                    }

                    // On the master this also stops the lifetime routine and switches off
                    // navigation, damage and the blocker.
                    if (isMaster)
                    {
                        if(_lifetimeRoutine != null) StopCoroutine(_lifetimeRoutine);
                        travelAgent.enabled                        = false;
                        damageReceiver.gameObject.SetActive(false);
                        damageTrigger.gameObject.SetActive(false);
                        blocker.gameObject.SetActive(false);
                    }
                    break;
                
                case e_travelEnd:
                    _geo.ActivateTurretForm();
                    break;
                
                case e_attackStart:
                    _geo.EnableRotor(true);
                    break;
                
                case e_attackEnd:
                    _geo.EnableRotor(false);
                    break;
                
                case e_powersStatus:
                    var powerLost = eventData as BoolEventData;
                    if (powerLost == null) break;
                    // The value is true while the owner is in range, so the out-of-range indicator
                    // shows only for false.
                    _geo.EnableOutOfRangeIndicator(!powerLost.value);            
                    break;

                // Resync events
                case e_resyncState:
                    // Resync replays the turret form and, when the trap was triggered, a spinning
                    // rotor.
                    var powerStatus = eventData as BoolEventData;
                    _geo.ActivateTurretForm();
                    if (powerStatus.value) _geo.EnableRotor(powerStatus.value);
                    break;

            }
        }
        
        
        /// <summary>
        /// Takes a flak area from the pool and sets it up at the given position. It deals
        /// travelHitDamage times the damage multiplier, truncated to int, over travelHitRange, and
        /// its hits play travelHitFx.
        /// </summary>
        private void _SpawnExplosionFlak(Vector3 position)
        {            
            var flak = travelExplosionFlak.Get<WeaponFlakArea>();
            
            flak.DamageArea.OwnerAvatarState = _owner;
            flak.DamageArea.TeamId           = _ownerTeamId;
            flak.Setup(_owner.player, position, (int) (_shredParams.travelHitDamage * AttackDamageMultiplier), DamageType.SecondaryAttack, 0, _shredParams.travelHitRange, 0.2f, 0, _GetOnDamageEventHandler(travelHitFx));
                       
        }

        /// <summary>
        /// Builds a damage callback bound to one fx id. For owners that are not bots, and for hits
        /// with positive damage on receivers with a valid owner, it plays the fx for everyone. The
        /// fx goes at the closest point on the target's first player collider, or at the receiver's
        /// position if there is none; the callback always returns false.
        /// </summary>
        private DamageTrigger.DamageDelegate _GetOnDamageEventHandler(int hitFx)
        {
            DamageTrigger.DamageDelegate eventDamageHandler = delegate(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
            {
                if (!_owner.player.character.RoomPlayer.IsBot() && damageReceiver.OwnerId != EntityId.Invalid && damageDealt > 0)
                {
                    var playFxData = new GameFxManager.PlayFxData(_owner.Id, new Vector3[1]);
                    
                    playFxData.data[0] = damageReceiver.playerCollision != null ? damageReceiver.playerCollision.Colliders[0].ClosestPoint(damageTrigger.transform.position) : damageReceiver.transform.position;

                    
                    if(!_owner.player.character.RoomPlayer.IsBot())
                    {
                        playFxData.dmgData = new GameFxManager.DamageFxData
                        {
                            dmgType = (int) damageTrigger.damageType,
                            damage  = (int) damageDealt
                        };
                    }

                    GameManagers.Fx.Play(FxTarget.Everyone, hitFx, playFxData, out _);
                }

                return false;
            };
            return eventDamageHandler;
        }

        /// <summary>
        /// Answers resync requests only for live traps that have finished travelling, sending
        /// whether the current cycle has been triggered.
        /// </summary>
        private void _OnResyncReq(IEventData data)
        {
            if (_state == States.Dead) return;
            if (!_activationInbound) return;
            _controlEventsChannel.TriggerEvent(e_resyncState, _trapTriggered? BoolEventData.c_True : BoolEventData.c_False);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();            
            // The null-conditional skips unregistering when GameManagers.Events is null.
            GameManagers.Events?.UnregisterCallback("ResReq", _OnResyncReq);
        }
    }
    #endregion
}
