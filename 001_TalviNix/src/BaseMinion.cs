/*
 * Networked minion actor. On the master it loads its tuning from the match parameters, sets up the
 * NavMeshAgent, slides forward during a spawn phase, runs MinionAttack every frame while alive and
 * applies damage to hit points. Attack phase, selected attack and movement state change through
 * property setters that broadcast control events. _OnControlEvent mirrors those events into fields
 * and passes them on to the MinionGeometry visuals. Non-master copies strip the attack, agent and
 * damage components in OnStartSlave. A "ResReq" event makes the master rebroadcast its attack and
 * movement state after a short random delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using TalviNix.Assets;
using TalviNix.Parameters;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace TalviNix
{
    public class BaseMinion : TargetableActor, IAttackingActor, IFeeingActor
    {

        /// <summary>
        /// Listener signature for OnDamageReceived; damage is the amount actually taken after
        /// clamping to the remaining hit points.
        /// </summary>
        public delegate void DamageReceivedHandler(EntityId attacker, float damage, DamageType type);

        public float spawnTime = 1.0f;
        [Space] public DataAssetReference parameters;

        public float spawnTravel;
        public bool spawnInvulnerability;

        /// <summary>
        /// Static registry of minions, added to in Awake on every copy and removed from in
        /// OnDestroy.
        /// </summary>
        public static List<BaseMinion> allMinions = new List<BaseMinion>();

        protected int _attackPhase;
        /// <summary>
        /// Starts at -1 until a selection is made through SelectedAttack or a received event.
        /// </summary>
        protected int _selectedAttack = -1;

        // Multipliers
        protected float _attackSpeedMultiplier = 1.0f;
        protected float _attackDamageMultiplier = 1.0f;

        protected float _movementSpeedMultiplier = 1.0f;
        /// <summary>
        /// Base agent speed rolled in OnStartMaster; _UpdateMovementSpeed scales it by the
        /// multiplier.
        /// </summary>
        protected float _defaultMovementSpeed = 1.0f;

        private bool _mvState;

        /// <summary>
        /// Any value above zero makes _UpdateMovementSpeed set the agent speed to 0.
        /// </summary>
        protected int _movementRootFlags; // Root motion

        // Events
        public const int e_isMoving = 4;
        /// <summary>
        /// Control event ids sent on _controlEventsChannel and matched in _OnControlEvent alongside
        /// the base class's e_state and e_hitPoints.
        /// </summary>
        public const int e_attackPhase = 5;
        public const int e_attackSelect = 20;

        /// <summary>
        /// Handle of the pending delayed attack rebroadcast; each setter stops it after sending a
        /// fresh change.
        /// </summary>
        private Coroutine _resyncAttackRoutine;

        /// <summary>
        /// Assigned by BaseMinionSpawner.AddMinion; when it is set, death removes the minion
        /// through the spawner instead of destroying it directly.
        /// </summary>
        [HideInInspector]
        public BaseMinionSpawner spawner;

        protected NavMeshAgent _agent;
        protected DamageReceiver _dmgReceiver;

        protected MinionParameters _parameters;
        protected MinionAttack _minionAttack;
        protected MinionMotionController _motionController;
        protected ParameterContainer _paramContainer;

        /// <summary>
        /// Invoked from OnReceiveDamage with the clamped damage, not the raw value.
        /// </summary>
        public DamageReceivedHandler OnDamageReceived;

        public virtual int AttackPhase
        {
            get { return _attackPhase; }

            set
            {
                // Equal values are ignored, so repeated assignments send no event.
                if (_attackPhase != value)
                {
                    _attackPhase = value;
                    _controlEventsChannel.TriggerEvent(e_attackPhase, new IntEventData(value));

                    // A change that has just been broadcast cancels any rebroadcast still waiting
                    // in _ResyncAttackRoutine.
                    if (_resyncAttackRoutine != null)
                    {
                        StopCoroutine(_resyncAttackRoutine);
                    }
                }

            }
        }

        public virtual int SelectedAttack
        {
            get { return _selectedAttack; }

            set
            {

                // As with AttackPhase, only a real change stores, broadcasts and cancels the
                // pending rebroadcast.
                if (_selectedAttack != value)
                {
                    _selectedAttack = value;
                    _controlEventsChannel.TriggerEvent(e_attackSelect, new IntEventData(value));

                    if (_resyncAttackRoutine != null)
                    {
                        StopCoroutine(_resyncAttackRoutine);
                    }

                }
            }
        }

        public bool MovementState
        {
            get { return _mvState; }

            set
            {
                if (value != _mvState)
                {
                    _mvState = value;
                    // The event carries the shared BoolEventData constants rather than a new
                    // instance.
                    _controlEventsChannel.TriggerEvent(e_isMoving, value ? BoolEventData.c_True : BoolEventData.c_False);

                    if (_resyncAttackRoutine != null)
                    {
                        StopCoroutine(_resyncAttackRoutine);
                    }
                }

            }
        }
        public virtual float AttackSpeedMultiplier
        {
            get { return _attackSpeedMultiplier; }

            set
            {
                // There is no change check: every assignment also pushes the value to the
                // geometry's attack animation speed, and Geometry must be a MinionGeometry or the
                // cast throws.
                _attackSpeedMultiplier = value;
                ((MinionGeometry)Geometry).SetAttackAnimSpeed(value);
            }

        }

        public virtual float AttackDamageMultiplier
        {
            get { return _attackDamageMultiplier; }
            set { _attackDamageMultiplier = value; }
        }



        public virtual int MovementRootFlags
        {
            get { return _movementRootFlags; }
            set
            {
                _movementRootFlags = value;
                // Recomputes the agent speed at once, so setting the flags stops or frees the
                // agent immediately.
                _UpdateMovementSpeed();
            }
        }

        public virtual float MovementSpeedMultiplier
        {
            get { return _movementSpeedMultiplier; }
            set
            {
                _movementSpeedMultiplier = value;
                _UpdateMovementSpeed();
            }
        }

        /// <summary>
        /// Caches GetComponent on first use; on a copy without an agent this returns null.
        /// </summary>
        public NavMeshAgent NavAgent
        {
            get
            {
                if (_agent == null)
                {
                    _agent = GetComponent<NavMeshAgent>();
                }

                return _agent;
            }
        }

        /// <summary>
        /// Searched in children as well, not only on this object.
        /// </summary>
        public DamageReceiver DmgReceiver
        {
            get
            {
                if (_dmgReceiver == null)
                {
                    _dmgReceiver = GetComponentInChildren<DamageReceiver>();
                }

                return _dmgReceiver;
            }
        }

        public MinionParameters Parameters { get => _parameters; }
        public MinionAttack MinionAttack { get => _minionAttack;  }

        public MinionMotionController MotionController { get => _motionController; }

        /// <summary>
        /// The first access adds a new ParameterContainer component rather than looking up an
        /// existing one; later accesses reuse the cached one.
        /// </summary>
        public ParameterContainer ParameterContainer
        {
            get
            {
                if (_paramContainer == null)
                {
                    _paramContainer = gameObject.AddComponent<ParameterContainer>();
                }

                return _paramContainer;
            }
        }

        /// <summary>
        /// Set only on the master, near the end of OnStartMaster.
        /// </summary>
        public Vector3 SpawnPosition { get; private set; }

        // ------------------------------------------------------------------------
        #region UnityAPI

        protected  override void Awake()
        {
            base.Awake();

            // Awake runs on master and non-master copies alike, so the list holds both.
            allMinions.Add(this);
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            // Tuning is looked up by the referenced asset's name; if none is found, hit points and
            // agent settings keep their current values.
            _parameters = MatchMode.Parameters.GetMinion(parameters.name);

            if (_parameters)
            {
                HitPoints = ParameterContainer.GetValue("hitpoints", _parameters.hitpoints);

                if (NavAgent)
                {
                    NavAgent.autoBraking = true;
                    NavAgent.angularSpeed = _parameters.angularSpeed;
                    NavAgent.acceleration = _parameters.acceleration;
                    // The agent halts at attack distance from its destination.
                    NavAgent.stoppingDistance = _parameters.attackDistance;

                    var speed = ParameterContainer.GetValue("speed", _parameters.speed);
                    var speedVariation = ParameterContainer.GetValue("speedVariation", 0f);
                    // Random spread around the base speed: speed 4 with variation 0.1 gives a
                    // value from 3.6 to 4.4, and variation 0 gives exactly 4.
                    _defaultMovementSpeed = speed + Random.Range(-speedVariation * speed, speedVariation * speed);
                    NavAgent.speed = _defaultMovementSpeed;
                }
            }

			_minionAttack = GetComponent<MinionAttack>();
            // The prefab must carry a MinionAttack here, since this call has no null check and
            // would throw.
            _minionAttack.Initialize();

            _motionController = GetComponent<MinionMotionController>();

            if (_motionController != null)
            {
                _motionController.Initialize();
            }

            // Without spawn invulnerability the damage callbacks are hooked now; otherwise _Spawn
            // hooks them once the slide is over.
            if (!spawnInvulnerability)
            {
                DmgReceiver.OnDamageReceivedCallback += OnReceiveDamage;
                DmgReceiver.OnModifierAddedCallback += _AddModifierHandler;
            }

            StartCoroutine(_Spawn());

            // Only the master answers resync requests, and OnDestroy unregisters under the same
            // isMaster test.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncRequest);

            // A receiver without a usable owner adopts this actor's Id.
            if (DmgReceiver.OwnerId == EntityId.Invalid || DmgReceiver.OwnerId == EntityId.Zero)
            {
                DmgReceiver.OwnerId = this.Id;
            }

            _actorAttackTarget.Setup(this, DmgReceiver);
            // The receiver's team comes from the attack-target setup on the line before, so these
            // two calls must stay in this order.
            DmgReceiver.TeamId = _actorAttackTarget.GetTeamId();

            SpawnPosition = transform.position;

            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += OnReceiveDamage;
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();

            // Only non-master copies are stripped; the master keeps its attack, agent and damage
            // receiver.
            if (!isMaster)
            {
                var minionAttack = GetComponent<MinionAttack>();
                if (minionAttack)
                {
                    minionAttack.Clear();
                    // Master-only behaviour is removed from this copy, which then follows state
                    // through _OnControlEvent.
                    Destroy(minionAttack);
                }

                _agent = gameObject.GetComponent<NavMeshAgent>();
                Destroy(_agent);

                var dmgReceiver = GetComponent<DamageReceiver>();
                if (dmgReceiver)
                {
                    Destroy(dmgReceiver);
                }

                // Parameters are still loaded so the Parameters property works on every copy.
                _parameters = MatchMode.Parameters.GetMinion(parameters.name);
            }

        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            allMinions.Remove(this);


            if (isMaster && GameManagers.Events != null)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncRequest);
            }
        }

        protected virtual void Update()
        {
            // MinionAttack is ticked only on the master and only while Alive; spawning, dead and
            // other states skip it.
            if (isMaster && _state == States.Alive)
            {
                if (_minionAttack)
                {
                    _minionAttack.Run();
                }
            }
        }

        #endregion


        // ------------------------------------------------------------------------
        // Send Attack event / Receive damage
        #region Generic Methods

        public virtual float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // Zero damage returns before any reaction, so the geometry plays no hit.
            if (value == 0)
            {
                return 0;
            }

            GeometryDamageReceived(owner);

            // Damage is clamped to what is left: 30 HP taking 50 applies 30, leaves 0 and sets
            // Dead.
            var dmgApplied = Mathf.Min(HitPoints, value);
            HitPoints -= dmgApplied;

            if (OnDamageReceived != null)
            {
                OnDamageReceived(owner, dmgApplied, type);
            }

            // The exact zero test works because the clamp lands HitPoints on 0.
            if (HitPoints == 0)
            {
                State = States.Dead;
            }

            return dmgApplied;
        }



        IEnumerator _Spawn()
        {
            // A spawnTime of 0 skips the slide and makes the minion Alive at once.
            if (spawnTime != 0)
            {
                if (NavAgent)
                {
                    // The agent is off during the slide so it doesn't fight Translate for the
                    // transform.
                    NavAgent.enabled = false;
                }

                var startTime = Time.time;

                // Constant speed that covers spawnTravel in spawnTime: 2 units over 1 s moves 2
                // units per second along local forward.
                var speed = spawnTravel / spawnTime;

                while ((Time.time - startTime) < spawnTime)
                {
                    var deltaTime = Time.deltaTime;
                    transform.Translate(Vector3.forward * speed * deltaTime, Space.Self);
                    yield return null;
                }

                if (NavAgent)
                {
                    NavAgent.enabled = true;
                }
            }

            // Alive is set here, after the slide, so Update only starts running attacks once
            // spawning has finished.
            State = States.Alive;

            // Invulnerable minions start taking damage through DmgReceiver only from this point.
            if (spawnInvulnerability)
            {
                DmgReceiver.OnDamageReceivedCallback += OnReceiveDamage;
                DmgReceiver.OnModifierAddedCallback += _AddModifierHandler;
            }

        }

        protected virtual void _OnResyncRequest( IEventData eventData)
        {

            // A new request restarts the delayed attack rebroadcast instead of stacking a second
            // one; the movement rebroadcast isn't tracked, so each request starts another.
            if (_resyncAttackRoutine != null)
            {
                StopCoroutine(_resyncAttackRoutine);
            }

            _resyncAttackRoutine = StartCoroutine(_ResyncAttackRoutine());
            StartCoroutine(_ResyncMovementRoutine());
        }

        IEnumerator _ResyncMovementRoutine()
        {
            // The real-time wait of 0.2 to 0.75 s ignores timeScale and spreads the minions'
            // replies out.
            yield return new WaitForSecondsRealtime(Random.Range(0.2f, 0.75f));
            _controlEventsChannel.TriggerEvent(e_isMoving, _mvState ? BoolEventData.c_True : BoolEventData.c_False);
        }

        IEnumerator _ResyncAttackRoutine()
        {

            yield return new WaitForSecondsRealtime(Random.Range(0.2f, 0.75f));

            // Current values are resent even if unchanged, because the channel is called directly
            // and the setters' equality checks are skipped.
            _controlEventsChannel.TriggerEvent(e_attackPhase, new IntEventData(_attackPhase));
            _controlEventsChannel.TriggerEvent(e_attackSelect, new IntEventData(_selectedAttack));
        }

        protected override void OnMatchStateChange(MatchManager.State state)
        {
            base.OnMatchStateChange(state);

            // At match end the attack and agent are switched off; state and geometry are left as
            // they are.
            if (state == MatchManager.State.END)
            {
                if (_minionAttack)
                {
                    _minionAttack.enabled = false;
                }

                if (NavAgent)
                {
                    NavAgent.enabled = false;
                }
            }

        }
        #endregion



        // ------------------------------------------------------------------------
        // Callback
        #region Callback

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            // The base class handles its own events first, then this switch mirrors shared values
            // into fields and visuals.
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_state:
                    {
                        _OnStateChanged(_state);
                        break;
                    }
                    
                case e_hitPoints:
                    {
                        _OnHitpointsVarChanged(_hitPoints);
                        break;
                    }

                case e_isMoving:
                    {
                        _OnMovingChanged(((BoolEventData)data).value);
                        break;
                    }

                case e_attackPhase:
                    {
                        // The field is written directly, not through the setter, so a received
                        // event isn't broadcast again.
                        _attackPhase = ((IntEventData)data).value;
                        _OnAttackPhaseChanged(_attackPhase);
                        break;
                    }

                case e_attackSelect:
                    {
                        _selectedAttack = ((IntEventData)data).value;
                        _OnSelectedAttackChanged(_selectedAttack);
                        break;
                    }
            }
        }

        protected virtual void _OnMovingChanged(bool isMoving)
        {
            ((MinionGeometry)Geometry).IsMoving = isMoving;
        }

        protected virtual void _OnStateChanged(States state)
        {
            switch (_state)
            {
                case States.Dead:
                case States.Destroyed:
                    // Only the master tears the minion down; the Die animation below still plays
                    // for a Dead state on every copy.
                    if (isMaster)
                    {
                        // Stop attacking
                        if (_minionAttack != null)
                        {
                            _minionAttack.Stop();
                        }

                        // Going through the spawner also drops the minion from the spawner's list
                        // and notifies its listeners; both paths destroy the actor after 2 s.
                        if (spawner)
                        {
                            // Remove from spawner
                            _ = spawner.RemoveMinion(this, 2.0f);
                        }
                        else
                        {
                            DestroyActor(2.0f);
                        }
                    }

                    // Destroyed skips the Die animation; only Dead plays it.
                    if (_state == States.Dead)
                    {
                        ((MinionGeometry)_geometry).Die();
                    }

                    break;
            }
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();

            // Unhooks the callbacks added in OnStartMaster or _Spawn and disables the receiver, so
            // the destroyed actor takes no more hits through it.
            DmgReceiver.OnDamageReceivedCallback -= OnReceiveDamage;
            DmgReceiver.OnModifierAddedCallback -= _AddModifierHandler;

            DmgReceiver.enabled = false;

        }

        protected virtual void _OnAttackPhaseChanged(int phase)
        {
            if (Geometry)
            {
                ((MinionGeometry)Geometry).Attack(_attackPhase);
            }
        }

        protected virtual void _OnSelectedAttackChanged(int attackId)
        {
            if (Geometry)
            {
                ((MinionGeometry)Geometry).SelectAttack(_selectedAttack);
            }
        }

        protected virtual void _OnHitpointsVarChanged(float hp)
        {
            // MaxHitPoints grows to the highest value seen, so the first sync at full health sets
            // the maximum; 50 HP out of 200 then shows a 0.25 bar.
            if (MaxHitPoints < hp)
            {
                MaxHitPoints = hp;
            }

            if (((MinionGeometry)Geometry).lifebar != null)
            {
                ((MinionGeometry)Geometry).lifebar.UpdateLevel(HitPoints / MaxHitPoints);
            }
        }

        #endregion

        public Vector3 GetBallisticPoint()
        {
            if (_geometry != null)
            {
                // The aim point sits a tenth of the geometry height above its origin, e.g. 0.2 up
                // for a height of 2.
                return _geometry.transform.position + Vector3.up * _geometry.height * 0.1f;
            }

            return transform.position;
        }

        public float GetTargetWidth()
        {
            // Every minion reports a width of 1.
            return 1.0f;
        }

        public bool IsShielded()
        {
            // A copy without a DamageReceiver, as on non-master copies, counts as shielded.
            return DmgReceiver != null ? DmgReceiver.IsShielded : true;
        }

        public bool IsAlive()
        {
            // Only Dead and Inactive count as not alive; every other state, Destroyed included,
            // returns true.
            if (State == States.Dead || State == States.Inactive) return false;

            return true;
        }


        private void _UpdateMovementSpeed()
        {
            if (isMaster && NavAgent != null)
            {
                // Positive root flags stop the agent; otherwise speed is the default times the
                // multiplier, e.g. 3.5 × 0.5 = 1.75, and only the master applies it.
                NavAgent.speed = (MovementRootFlags > 0) ? 0 : _defaultMovementSpeed * _movementSpeedMultiplier;
            }
        }
    }
}
