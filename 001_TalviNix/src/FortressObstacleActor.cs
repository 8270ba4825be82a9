/*
 * Runs a destructible obstacle that a fortress boss weapon places in the level. The master owns
 * hit points, damage and the lifetime timer, and shares the obstacle's state with other peers
 * through control events. Every peer handles an incoming state event the same way: Alive grows the
 * collider and spawns the geometry, while Dead or Inactive hides it. Deactivate, called when hit
 * points reach zero or the alive timer ends, sets Dead or Inactive. It then waits until the
 * geometry reports it is no longer visible before raising OnActorAvailable. A peer that asks for a
 * resync through "ResReq" gets the master's current state as a c_resync event.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    public class FortressObstacleActor : Actor
    {
        /// <summary>
        /// Shared across all instances: Awake adds one and OnDestroy removes one, so it counts
        /// obstacles that currently exist.
        /// </summary>
        public static int obstacleActorsCount;

        [Space] public bool upgraded;
        /// <summary>
        /// Search radius for NavMesh.SamplePosition when the master activates; the obstacle snaps
        /// to the nearest navmesh point within this distance, or stays put if there is none.
        /// </summary>
        public float navWidth = 10;

        [Space] public GameObject obstacle;
        public AnimationCurve obstacleScaleCurve;
        /// <summary>
        /// Seconds over which _ScaleRoutine grows the collider radius, stepped by fixedDeltaTime.
        /// </summary>
        public float obstacleScaleTime;

        [Space] public DamageReceiver dmgReceiver;

        /// <summary>
        /// Defense-wall obstacles never start the alive timer, so they stay until their hit points
        /// reach zero or Deactivate is called.
        /// </summary>
        [HideInInspector] public bool isDefenseWall;
        [HideInInspector] public Vector3 defenseWallPos = Vector3.zero;

        /// <summary>
        /// Invoked at the start of Deactivate with its destroy flag, before the state changes or
        /// anything is torn down.
        /// </summary>
        public Action<FortressObstacleActor, bool> OnObstacleDeactivated;
        /// <summary>
        /// Invoked by _FreeActor once the geometry has finished hiding.
        /// </summary>
        public Action<FortressObstacleActor> OnActorAvailable;

        /// <summary>
        /// Zero means not captured yet; the first hit point event stores its value here as the
        /// lifebar's full amount.
        /// </summary>
        private float _maxHitpoints;
        private Coroutine _aliveCounter;
        private Coroutine _scaleRoutine;
        private float _colliderMaxRadius;
        private AvatarState _ownerState;
        /// <summary>
        /// Setup overwrites this default with the parameter value plus a jitter of up to ±0.1 s.
        /// </summary>
        private float _maxAliveTime = 10.0f;
        /// <summary>
        /// Keeps Activate from calling the geometry's Spawn again while the obstacle is already
        /// shown; Hide clears it.
        /// </summary>
        private bool _visible;

        private CapsuleCollider _obstacleCollider;
        public CapsuleCollider ObstacleCollider
        {
            get
            {
                // The collider lives on the obstacle child and is looked up on first access, so
                // Awake can already use it.
                if (_obstacleCollider == null) _obstacleCollider = obstacle.GetComponent<CapsuleCollider>();
                return _obstacleCollider;
            }
        }

        /// <summary>
        /// Control event id for the resync reply; its payload is the state cast to int.
        /// </summary>
        private const int c_resync = 101;

        protected override void Awake()
        {
            // The collider starts off, and its authored radius is kept as the size _ScaleRoutine
            // grows back up to.
            ObstacleCollider.enabled = false;
            _colliderMaxRadius = ObstacleCollider.radius;
            obstacleActorsCount++;
            _visible = false;
            _maxHitpoints = 0;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (GameManagers.Events != null) 
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            obstacleActorsCount--;
        }

        private ActorAttackTarget _actorAttackTarget;

        protected void _SetupAttackTarget()
        {
            if (_actorAttackTarget == null)
            {
                _actorAttackTarget = GetComponent<ActorAttackTarget>();
                if (_actorAttackTarget != null)
                    _actorAttackTarget.Setup(this, null);
            }
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                case c_resync: Resync(((IntEventData)data).value); break;

                case Actor.e_hitPoints:
                {
                    // The first hit point value seen becomes the maximum, so if Setup sets 500, a
                    // later 250 shows as 250/500 = 0.5 on the lifebar.
                    if (_maxHitpoints == 0)
                        _maxHitpoints = _hitPoints;
                    _OnHitpointsVarChanged(_hitPoints);
                    break;
                }

                case e_state:
                {
                    // Alive activates; Dead hides with an explosion and Inactive hides quietly.
                    // Resync maps the states the same way.
                    switch (_state)
                    {
                        case States.Alive: Activate(); break;
                        case States.Dead: Hide(true, true); break;
                        case States.Inactive: Hide(false, true); break;
                    }
                    break;
                }
            }
        }

        public void Setup(BossWeaponParams_Fortress parameters, bool isDefensewall, Vector3 defenseWallPos, AvatarState owner)
        {
            _ownerState = owner;
            isDefenseWall = isDefensewall;
            this.defenseWallPos = defenseWallPos;
            dmgReceiver.OwnerId = Id;
            dmgReceiver.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
            // Setting State last means the Alive transition happens only after the owner, receiver
            // ids, hit points and lifetime are in place.
            HitPoints = upgraded ? parameters.upgradedObstacleHitpoints : parameters.obstacleHitpoints;
            _maxAliveTime = parameters.obstacleMaxAliveTime + UnityEngine.Random.Range(-0.1f,0.1f);

            State = States.Alive;
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            // Only the master answers resync requests; OnDestroy removes this callback.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
            _SetupAttackTarget();
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // Non-masters activate as soon as they start; a later state or resync event can still
            // hide them.
            if (!isMaster) 
                Activate();
            _SetupAttackTarget();
        }

        private void _OnResyncReq(IEventData _)
        {
            // The -1 target sends the current state to every peer, and each slave applies it in
            // Resync.
            _controlEventsChannel.TriggerEvent(c_resync, new IntEventData((int)_state), -1);
        }

        public void Activate()
        {
            // Only the master enables damage, snaps to the navmesh, shows the obstacle object and
            // starts the timer; other peers turn their damage receiver off, so hits are handled
            // only on the master.
            if (isMaster)
            {
                dmgReceiver.gameObject.SetActive(true);
                // Each Activate adds one subscription and each Deactivate removes one, so the two
                // calls are meant to alternate.
                dmgReceiver.OnDamageReceivedCallback += OnReceiveDamage;

                if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, navWidth, -1))
                    transform.position = hit.position;

                obstacle.gameObject.SetActive(true);

                if (!isDefenseWall)
                    _aliveCounter = StartCoroutine(_AliveCounter());
            }
            else
                dmgReceiver.gameObject.SetActive(false);

            // Restarting from zero cancels any growth already in progress.
            if (_scaleRoutine != null)
                StopCoroutine(_scaleRoutine);

            _scaleRoutine = StartCoroutine(_ScaleRoutine(true));

            if (_geometry && !_visible)
                (_geometry as FortressObstacleGeometry).Spawn();
            _visible = true;
        }

        private void Resync(int state)
        {
            // The master is the source of the state and ignores its own resync broadcast.
            if (isMaster) return;

            _state = (States)state;
            switch (_state)
            {
                case States.Alive: Activate(); break;
                case States.Dead: Hide(true, true); break;
                case States.Inactive: Hide(false, true); break;
            }
        }

        public void Deactivate(bool destroy=true)
        {
            OnObstacleDeactivated?.Invoke(this, destroy);

            if (_aliveCounter != null)
                StopCoroutine(_aliveCounter);
            // destroy=true gives Dead (explode), false gives Inactive (quiet hide).
            State = destroy ? States.Dead : States.Inactive;
            dmgReceiver.gameObject.SetActive(false);
            dmgReceiver.OnDamageReceivedCallback -= OnReceiveDamage;
            obstacle.gameObject.SetActive(false);
            // The actor is offered for reuse only after the geometry's hide animation ends.
            StartCoroutine(_FreeActor());
        }

        /// <summary>
        /// Lerps the collider radius along obstacleScaleCurve once per fixed step, for example 25
        /// steps for 0.5 s at 0.02 s; at the end it snaps to the target and leaves the collider on
        /// only when active.
        /// </summary>
        IEnumerator _ScaleRoutine(bool active)
        {
            var startRadius = active ? 0.0f : _colliderMaxRadius;
            var targetRadius = active ? _colliderMaxRadius : 0.0f;

            ObstacleCollider.radius = startRadius;
            ObstacleCollider.enabled = true;

            var time = 0.0f;
            // A scale time of zero or less skips the loop, and the radius jumps straight to its
            // target.
            while (time < obstacleScaleTime)
            {
                var ratio = obstacleScaleCurve.Evaluate(time / obstacleScaleTime);

                ObstacleCollider.radius = Mathf.Lerp(startRadius, targetRadius, ratio);

                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            ObstacleCollider.radius = targetRadius;
            ObstacleCollider.enabled = active;
        }

        /// <summary>
        /// Returns the damage actually applied, capped at the remaining hit points: with 30 HP, a
        /// hit of 50 applies 30, leaves 0 and deactivates with destroy.
        /// </summary>
        public float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel= HeroRageLevel.None)
        {
            // Zero damage is ignored completely, with no geometry hit reaction.
            if (value == 0)
                return 0.0f;

            GeometryDamageReceived(owner);

            var hp = Mathf.Min(HitPoints, value);
            HitPoints -= hp;

            // The exact zero check works because Mathf.Min keeps the subtraction from going below
            // zero.
            if (HitPoints == 0)
                Deactivate();
            return hp;
        }

        IEnumerator _AliveCounter()
        {
            // Deactivate stops this timer if the hit points run out first.
            yield return new WaitForSeconds(_maxAliveTime);
            Deactivate();
        }

        IEnumerator _FreeActor()
        {
            // Checks every frame until the geometry's ScaleAnim clears IsVisible at the end of a
            // hide.
            yield return new WaitWhile(()=> (_geometry as FortressObstacleGeometry).IsVisible);
            OnActorAvailable?.Invoke(this);
        }

        private void Hide(bool explode, bool destroyOnEnd)
        {
            _visible = false;
            // The collider turns off at once, so the obstacle stops blocking before the geometry
            // animation ends.
            ObstacleCollider.enabled = false;

            if (_geometry)
                (_geometry as FortressObstacleGeometry).Die(explode, destroyOnEnd);
        }

        private void _OnHitpointsVarChanged(float hp)
        {
            // Passes the current HitPoints value rather than the hp argument.
            if (_geometry)
                (_geometry as FortressObstacleGeometry).OnHitpointsChanged(HitPoints, _maxHitpoints);
        }
    }
}
