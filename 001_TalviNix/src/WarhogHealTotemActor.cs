/*
 * Heal totem dropped for the boss. On the master it follows an assigned target for a deployment
 * time, then falls and deals fall damage during a short trigger window. It then raises a blocker,
 * becomes damageable, and heals the boss at healRate whenever the boss stands within activeRange.
 * The master drives this in _LifetimeRoutine and announces each stage through control events;
 * _OnControlEvent mirrors the drop, blocker, power and heal visuals onto WarhogHealTotemGeometry.
 * A ResReq event gets the current stage sent back as e_resyncState, and death turns off the
 * colliders and raises onDeath on the master.
 */
using System;
using UnityEngine;

namespace TalviNix {

    public class WarhogHealTotemActor : TargetableActor, IAttackingActor {

        public BossGadgetParams_HealDrop Parameters { get; protected set; }
        public BossAvatarState BossAvatarState { get { return _bAS; } }
        /// <summary>
        /// Raised only on the master, when the state event reports death.
        /// </summary>
        public Action<WarhogHealTotemActor> onDeath;

        public float AttackSpeedMultiplier { get; set; } = 1.0f;
        public float AttackDamageMultiplier { get; set; } = 1.0f;

        // Events Ids
        const ushort e_drop = 30;
        /// <summary>
        /// Control-event ids handled in _OnControlEvent alongside the base ids e_state and
        /// e_hitPoints.
        /// </summary>
        const ushort e_powerStatus = 31;
        const ushort e_blockerEnable = 32;
        const ushort e_healTick = 33;
        const ushort e_resyncState = 41;

        [Header("Parameters")]
        public GameFxAssetReference explosionHitFx;
        public Assets.DataAssetReference gadgetParamAsset;

        [Header("References")]
        public GameObject blocker;
        public DamageReceiver damageReceiver;
        public DamageTrigger damageTrigger;
        public Rigidbody rb;

        /// <summary>
        /// Seconds between power-range checks, and also the step by which heal time is counted.
        /// </summary>
        public float rangeCheckInterval = 0.3f;

        WarhogHealTotemGeometry _geo;
        Coroutine _lifetimeRoutine;
        BossAvatarState _bAS;
        AttackTarget _targetFollow;
        IntEventData _healEventData;
        int _ownerTeamId;
        bool _powerStatus;
        /// <summary>
        /// Square of Parameters.activeRange, compared against squared distances so no square root
        /// is needed; for example, activeRange 10 stores 100.
        /// </summary>
        float _activeSqRange;
        /// <summary>
        /// Velocity state that SmoothDamp carries between calls while the totem follows its target.
        /// </summary>
        Vector3 _refVel;
        /// <summary>
        /// Set when the drop starts; resync requests are ignored before that.
        /// </summary>
        bool _dropStarted;

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            if (!string.IsNullOrEmpty(gadgetParamAsset))
            {
                // Parameters are looked up by the asset's name, and every later stage reads from
                // them.
                Parameters = MatchMode.Parameters.GetBossGadget(gadgetParamAsset.name) as BossGadgetParams_HealDrop;
            }

            _bAS = PlayerEntity.bossPlayer.AvatarState as BossAvatarState;
            // The totem's team is the boss player's room team. The receiver uses it, while the
            // trigger takes its team from AttackTarget.
            _ownerTeamId = _bAS.player.character.RoomPlayer.TeamId;

            damageTrigger.rage = 0;
            damageTrigger.Owner = Id;
            damageTrigger.TeamId = AttackTarget.GetTeamId();
            damageTrigger.OwnerAvatarState = _bAS;
            damageTrigger.damageType = DamageType.Minion;
            damageTrigger.DamageEvent += _GetOnDamageEventHandler((int)explosionHitFx);
            // The trigger deals the fall damage and is switched on only briefly after landing.
            damageTrigger.damage = Parameters.fallDamage;

            damageReceiver.OwnerId = Id;
            damageReceiver.TeamId = _ownerTeamId;
            damageReceiver.OnModifierAddedCallback += _AddModifierHandler;
            damageReceiver.OnDamageReceivedCallback += _OnDamageReceived;

            _activeSqRange = Mathf.Pow(Parameters.activeRange, 2);
            _hitPoints = Parameters.totemMaxHp;
            // The lifetime sequence is started only here, on the master.
            StartCoroutine(_LifetimeRoutine());

            // Registered only on the master, so only the master answers resync requests; OnDestroy
            // removes the callback.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            _geo = Geometry as WarhogHealTotemGeometry;

            // Loaded here too when OnStartMaster has not already set it, because the geometry
            // reads Parameters.fallTime during its drop.
            if(Parameters == null && !string.IsNullOrEmpty(gadgetParamAsset))
            {
                Parameters = MatchMode.Parameters.GetBossGadget(gadgetParamAsset.name) as BossGadgetParams_HealDrop;
            }

            if(_bAS == null)
            {
                _bAS = PlayerEntity.bossPlayer.AvatarState as BossAvatarState;
            }

            // The blocker and colliders start hidden; control events and the lifetime routine turn
            // them on later.
            blocker.SetActive(false);
            damageReceiver.gameObject.SetActive(false);
            damageTrigger.gameObject.SetActive(false);

        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();

            State = States.Dead;


        }


        System.Collections.IEnumerator _LifetimeRoutine()
        {
            yield return null;

            // Wait a bit while following the target
            var t = Parameters.deployementTime;
            // The deployment phase runs on fixed steps: deployementTime 2 with a fixed step of
            // 0.02 s gives about 100 iterations.
            while((t -= Time.fixedDeltaTime) > 0.0f)
            {
                if (_targetFollow != null)
                {

                    // The totem approaches the target within roughly targetReachTime, capped at
                    // targetFollowMaxSpeed.
                    var smoothPosition = Vector3.SmoothDamp(rb.position, _targetFollow.transform.position, ref _refVel, Parameters.targetReachTime, Parameters.targetFollowMaxSpeed, Time.fixedDeltaTime);
                    rb.MovePosition(smoothPosition);

                }
                yield return new WaitForFixedUpdate();
            }

            _dropStarted = true;
            _controlEventsChannel.TriggerEvent(e_drop);


            // wait fall;
            yield return new WaitForSeconds(Parameters.fallTime + .1f);

            // activate triggers
            damageTrigger.gameObject.SetActive(true);
            // The fall-damage trigger is live only during this 0.2 s window.
            yield return new WaitForSeconds(.2f);
            damageTrigger.gameObject.SetActive(false);

            // activate blocker
            _controlEventsChannel.TriggerEvent(e_blockerEnable);

            // The blocker is raised through an event so every peer shows it, and the totem becomes
            // damageable half a second later.
            yield return new WaitForSeconds(.5f);

            // activate damage receiver
            damageReceiver.gameObject.SetActive(true);

            // t leaves the deployment loop at or below zero, so the first iteration of the heal
            // loop checks power at once.
            var healT = 0.0f;
            while (_state != States.Dead)
            {
                yield return null;

                // t now counts down to the next power check by frame time, and each check adds
                // rangeCheckInterval back.
                if (t <= 0.0f)
                {
                    t += rangeCheckInterval;

                    _CheckPoweStatus();

                    if (_powerStatus)
                    {
                        // healT is spent only while powered. Example with healRate 1 and interval
                        // 0.3: healT goes -0.3 (heal, back to 0.7), 0.4, 0.1, -0.2 (heal, 0.8).
                        // Heals therefore land every third or fourth check and average one per
                        // second.
                        healT -= rangeCheckInterval;
                        if (healT <= 0.0f)
                        {
                            healT += (1.0f / Parameters.healRate);
                            _SendHeal();
                        }

                    }

                }
                else
                {
                    t -= Time.deltaTime;
                }
            }


        }

        void _SendHeal()
        {
            
            
            // Only a positive result from AddResource is broadcast, truncated to an int; one
            // IntEventData is reused for every heal event.
            var hpHeal = _bAS.ModifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints, Parameters.healTick);
            if (_healEventData == null)
            {
                _healEventData = new IntEventData(0);
            }

            if (hpHeal > 0)
            {
                _healEventData.value = (int)hpHeal;
                _controlEventsChannel.TriggerEvent(e_healTick, _healEventData);
            }

        }

        /// <summary>
        /// Runs on every peer, master included, so visuals and the blocker stay in step. Actor's ids
        /// e_state and e_hitPoints are handled here as well as this class's own e_* constants.
        /// </summary>
        protected override void _OnControlEvent(int eventId, IEventData eventData)
        {
            base._OnControlEvent(eventId, eventData);
            switch (eventId)
            {
                case e_blockerEnable:
                    blocker.gameObject.SetActive(true);
                    break;

                case e_healTick:
                    // Stores the received data in the same field that _SendHeal reuses.
                    _healEventData = eventData as IntEventData;
                    if(_healEventData != null)
                    {
                        _geo.Heal(_healEventData.value);
                    }
                    break;

                case e_powerStatus:
                    {
                        if (eventData is BoolEventData)
                        {
                            _geo.ParticleSysActive = ((BoolEventData)eventData).value;
                        }
                    }
                    break;

                case e_drop:
                    _geo.Drop();
                    break;

                // Slaves copy hit points from the event and raise MaxHitPoints to fit. The master
                // reads its own _hitPoints, and at zero or below it marks the totem dead and
                // destroys the actor after 3 seconds.
                case e_hitPoints:
                    if (!isMaster)
                    {
                        _hpEventData = eventData as FloatEventData;
                        _hitPoints = _hpEventData.value;
                        if (MaxHitPoints < _hitPoints)
                        {
                            MaxHitPoints = _hitPoints;
                        }
                    }
                    else if (_hitPoints <= 0.0f)
                    {
                        State = States.Dead;
                        DestroyActor(3.0f);
                    }

                    if (HitPoints > MaxHitPoints)
                    {
                        MaxHitPoints = HitPoints;
                    }
                    // Example: 30 of 120 hit points shows a quarter-full bar.
                    _geo.UpdateHpBar(HitPoints / MaxHitPoints);

                    break;

                case e_state:
                    // Only slaves copy the state from the event; the master keeps the _state it
                    // already holds.
                    var stateData = eventData as IntEventData;

                    // update state
                    if (!isMaster) _state = (Actor.States)stateData.value;

                    if (_state == States.Dead)
                    {

                        blocker.gameObject.SetActive(false);
                        _geo.Die();

                        // Only the master turns off its colliders, stops the lifetime handle if
                        // one is stored, and raises onDeath.
                        if (isMaster)
                        {

                            if (_lifetimeRoutine != null)
                            {
                                StopCoroutine(_lifetimeRoutine);
                            }

                            damageTrigger.gameObject.SetActive(false);
                            damageReceiver.gameObject.SetActive(false);
                            
                            onDeath?.Invoke(this);
                        }

                        
                    }

                    break;

                // Slaves jump to the landed stage. Drop does nothing if it has already started,
                // and the blocker and particles follow the master's power status.
                case e_resyncState:

                    //update state
                    if (!isMaster)
                    {
                        _geo.Drop();
                        blocker.gameObject.SetActive(true);
                        _geo.ParticleSysActive = ((BoolEventData)eventData).value;
                    }

                    break;
            }
        }

        void _OnResyncReq(IEventData data)
        {
            // Answered only once the drop has begun and while the totem is alive, carrying the
            // current power status.
            if (_state != States.Dead && _dropStarted)
            {
                _controlEventsChannel.TriggerEvent(e_resyncState, _powerStatus? BoolEventData.c_True : BoolEventData.c_False);

            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameManagers.Events?.UnregisterCallback("ResReq", _OnResyncReq);

        }


        #region OTHER METHODS
        /// <summary>
        /// The target is followed during deployment only; with null, the totem stays where it is.
        /// </summary>
        public void SetTargetFollow(AttackTarget at)
        {
            _targetFollow = at;
        }
        #endregion

        #region HELPER METHODS


        DamageTrigger.DamageDelegate _GetOnDamageEventHandler(int hitFx)
        {
            // The lambda's damageTrigger and damageReceiver parameters hide the fields of the same
            // names, so inside it they refer to the hit's trigger and receiver.
            return (damageTrigger, damageReceiver, damageDealt) =>
            {

                // Hit effects play only when the boss is not a bot and the damage landed on a
                // receiver with a valid owner.
                if (!_bAS.player.character.RoomPlayer.IsBot())
                {
                    if (damageReceiver.OwnerId != EntityId.Invalid && damageDealt > 0)
                    {
                        var playFxData = new GameFxManager.PlayFxData(_bAS.Id, new Vector3[1]);
                        // The fx point is the closest point on the player's first collider to the
                        // trigger, or the receiver's position when it has no player collision.
                        playFxData.data[0] = damageReceiver.playerCollision != null ? damageReceiver.playerCollision.Colliders[0].ClosestPoint(damageTrigger.transform.position) : damageReceiver.transform.position;

                        if (!_bAS.player.character.RoomPlayer.IsBot())
                        {
                            playFxData.dmgData = new GameFxManager.DamageFxData
                            {
                                dmgType = (int)damageTrigger.damageType,
                                damage = (int)damageDealt
                            };
                        }

                        GameManagers.Fx.Play(FxTarget.Everyone, hitFx, playFxData, out _);
                    }
                }
                return false;
            };
        }


        float _OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            // Once hit points reach zero, further damage is ignored and reported as 0; otherwise
            // the full amount is reported, even when it exceeds the remaining hit points.
            if (_hitPoints <= 0) return 0;

            HitPoints -= damage;
            GeometryDamageReceived(attackerId);

            return damage;
        }

        void _CheckPoweStatus()
        {
           // Distance is measured in the XZ plane only. Example: range 10 gives 100. A boss 6 and
           // 8 units away on X and Z gives 36 + 64 = 100, which is not greater, so the totem is
           // powered.
           var sSDist = VectorMath.V3DeltaSqrMagnitudeXZ(transform.position, BossAvatarState.transform.position);
            if (sSDist > _activeSqRange)
            {
                // Events are sent only when the status changes, not on every check.
                if (_powerStatus)
                {
                    _powerStatus = false;
                    _controlEventsChannel.TriggerEvent(e_powerStatus, BoolEventData.c_False);
                }
            }
            else if (!_powerStatus)
            {
                _powerStatus = true;
                _controlEventsChannel.TriggerEvent(e_powerStatus, BoolEventData.c_True);
            }
        }
        #endregion


    }
}
