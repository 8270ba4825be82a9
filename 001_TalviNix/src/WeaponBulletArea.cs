/*
 * Drives a pooled damage area through one play cycle. A Play overload sets up the owner, callbacks
 * and fx through _Begin, then starts a fixed-step coroutine that moves the kinematic rigidbody.
 * Stop ends the cycle, whether from a hit, a timeout or destruction. The GameObject's active state
 * serves both as the playing flag and as pool availability. _Begin subscribes to the
 * DamageTrigger's CollisionEvent and Stop unsubscribes; Stop also ends, for every peer, the
 * networked fx that _Begin started under a unique id.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Pooled damage area that either flies in a straight line at a fixed velocity or stretches
    /// from a launch point toward a target along a curve (a tongue), for maxAlivetime seconds.
    /// endOfLifeCallback runs on every end, hit or not; HitCount tells the two apart.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(DamageTrigger))]
    public class WeaponBulletArea : MonoBehaviour, IPoolable
    {
        [Header("General")] public bool stopOnFirstHit = true;

        public float maxAlivetime = 10.0f;
        public Action<WeaponBulletArea> endOfLifeCallback;

        DamageTrigger _dmgTrigger;
        CapsuleCollider _collider;
        Rigidbody _rigidbody;
        protected Transform _transform;
        protected Coroutine _bulletRoutine;
        /// <summary>
        /// Id of the travel fx started in _Begin; it is c_InvalidId when none is running, which is
        /// what Stop checks before stopping it.
        /// </summary>
        protected int _clientFxId = GameFxManager.c_InvalidId;
        /// <summary>
        /// Fx played at each counted hit; 0 plays nothing.
        /// </summary>
        protected int _hitFx;
        protected PlayerEntity _owner;
        protected Action<DamageTrigger.CollisionData> _hitCallback;

        public float AliveTimeOverride => -1;

        /// <summary>
        /// Hits counted since the last Play.
        /// </summary>
        public int HitCount { get; private set; }

        /// <summary>
        /// How far a stretching area has gone toward its target, as the curve gives it; a flying
        /// area reports the fraction of its lifetime spent.
        /// </summary>
        public float Progress { get; private set; }

        public DamageTrigger DamageTrigger
        {
            get
            {
                // Cached on first use; Unity's null test also fetches the component again if the
                // cached one was destroyed.
                if (_dmgTrigger == null)
                {
                    _dmgTrigger = GetComponent<DamageTrigger>();
                }

                return _dmgTrigger;
            }
        }

        public CapsuleCollider Collider
        {
            get
            {
                if (_collider == null)
                {
                    _collider = GetComponent<CapsuleCollider>();
                }

                return _collider;
            }
        }

        public Rigidbody MyRigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = GetComponent<Rigidbody>();

                    // Kinematic and without gravity so only MovePosition drives the body.
                    _rigidbody.useGravity = false;
                    _rigidbody.isKinematic = true;
                }

                return _rigidbody;
            }
        }

        protected bool IsPlaying
        {
            // Since this reads activeSelf, a deactivated area is never playing, and the guard in
            // Stop turns a second Stop into a no-op.
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        void Awake()
        {
            // Deactivates at once, so a new instance waits as available until Play.
            IsPlaying = false;
            _transform = transform;
        }

        void OnDestroy()
        {
            // Destruction still unsubscribes, stops the fx and fires endOfLifeCallback, but only
            // if the area was playing.
            Stop();
        }

        public void Stop()
        {
            if (IsPlaying)
            {
                if (_bulletRoutine != null)
                {
                    StopCoroutine(_bulletRoutine);
                }

                // Unity's overloaded bool test, so a destroyed DamageTrigger is skipped.
                if (DamageTrigger)
                {
                    DamageTrigger.CollisionEvent -= OnCollision;
                }

                if (_owner && _clientFxId != GameFxManager.c_InvalidId)
                {
                    GameManagers.Fx.Stop(FxTarget.Everyone, _clientFxId, null);
                }
                _clientFxId = GameFxManager.c_InvalidId;

                // The object is deactivated before the callback, so the area already reports
                // itself available when endOfLifeCallback runs, and the callback may return it to
                // the pool straight away.
                IsPlaying = false;
                if (endOfLifeCallback != null)
                {
                    endOfLifeCallback.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Flies from startPosition at velocity. The fx gets the start, the velocity and the
        /// lifetime in the x of its third entry.
        /// </summary>
        public void Play(PlayerEntity owner, Vector3 startPosition, Vector3 velocity,
            Action<DamageTrigger.CollisionData> hitCallback, int fx = 0, int hitFx = 0)
        {
            _Begin(owner, startPosition, hitCallback, fx, hitFx,
                new[] { startPosition, velocity, new Vector3(maxAlivetime, 0.0f, 0.0f) });

            // LookRotation is skipped for a zero vector, so a zero velocity keeps the rotation
            // left over from the previous play.
            if (velocity != Vector3.zero)
            {
                _transform.rotation = Quaternion.LookRotation(velocity);
            }
            // _Begin has already activated the object, which StartCoroutine requires.
            _bulletRoutine = StartCoroutine(_FlyRoutine(velocity));
        }

        /// <summary>
        /// Stretches from startPosition to targetPosition: after t seconds of stretchTime it
        /// stands stretchCurve(t / stretchTime) of the way there.
        /// </summary>
        public void Play(PlayerEntity owner, Vector3 startPosition, Vector3 targetPosition, float stretchTime,
            AnimationCurve stretchCurve, Action<DamageTrigger.CollisionData> hitCallback, int ttlFx = 0, int hitFx = 0)
        {
            _Begin(owner, startPosition, hitCallback, ttlFx, hitFx,
                new[] { startPosition, targetPosition, new Vector3(stretchTime, 0.0f, 0.0f) });

            Vector3 direction = targetPosition - startPosition;
            if (direction != Vector3.zero)
            {
                _transform.rotation = Quaternion.LookRotation(direction);
            }
            // Same ordering as the flying overload: the object is active before the coroutine
            // starts.
            _bulletRoutine = StartCoroutine(_StretchRoutine(startPosition, targetPosition, stretchTime, stretchCurve));
        }

        private void _Begin(PlayerEntity owner, Vector3 startPosition, Action<DamageTrigger.CollisionData> hitCallback,
            int fx, int hitFx, Vector3[] fxData)
        {
            // Replaying an active area ends the old cycle first, which fires endOfLifeCallback for
            // that cycle before the new owner and callbacks are stored.
            if (IsPlaying)
            {
                Stop();
            }

            _owner = owner;
            _hitCallback = hitCallback;
            _hitFx = hitFx;
            // Reset on every play, so HitCount and Progress describe only this cycle.
            HitCount = 0;
            Progress = 0.0f;

            if (owner && fx != 0)
            {
                // A fresh unique id lets Stop end exactly this fx on every peer.
                _clientFxId = GameFxManager.UniqueFxId;
                GameManagers.Fx.Play(FxTarget.Everyone, _clientFxId, fx, new GameFxManager.PlayFxData(_owner.Id, fxData));
            }

            // The area is moved before it is activated, so it appears at the start point.
            _transform.position = startPosition;

            if (DamageTrigger)
            {
                // Without an owner, the trigger keeps whatever Owner, TeamId and OwnerAvatarState
                // it held before.
                if (_owner)
                {
                    DamageTrigger.Owner = _owner.Id;
                    DamageTrigger.TeamId = _owner.character.RoomPlayer.TeamId;
                    DamageTrigger.OwnerAvatarState = _owner.AvatarState;
                }
                // Paired with the unsubscribe in Stop; because _Begin first stops an area that is
                // playing, a replay never adds a second subscription.
                DamageTrigger.CollisionEvent += OnCollision;
            }

            IsPlaying = true;
        }

        protected void OnCollision(DamageTrigger.CollisionData data)
        {
            bool shouldHit = false;

            // Without a receiver only the floor and hard walls count.
            if (data.receiver == null)
            {
                int layer = data.collider.gameObject.layer;
                if (layer == PhysicsUtils.c_layer_Floor ||
                    layer == PhysicsUtils.c_layer_HardWalls)
                {
                    shouldHit = true;
                }
            }
            else
            {
                shouldHit = true;
            }

            // Other colliders without a receiver are ignored entirely and do not count as hits.
            if (shouldHit)
            {
                // Counted before the callback and before Stop, so both hitCallback and
                // endOfLifeCallback see the hit.
                HitCount++;

                if (_owner && _hitFx != 0)
                {
                    // The hit fx uses c_InvalidId because it is never stopped by id; its only data
                    // is the contact point.
                    GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, _hitFx,
                        new GameFxManager.PlayFxData(_owner.Id,
                            new[] { data.collisionPoint }));
                }

                if (_hitCallback != null)
                {
                    _hitCallback.Invoke(data);
                }

                if (stopOnFirstHit)
                {
                    // With stopOnFirstHit false, the area keeps going and HitCount can grow past
                    // 1.
                    Stop();
                }
            }
        }

        protected IEnumerator _FlyRoutine(Vector3 velocity)
        {
            float aliveTime = 0;
            while (aliveTime < maxAlivetime)
            {
                // Waits first, so the first move happens one physics step after Play, and every
                // move lines up with the physics step.
                yield return new WaitForFixedUpdate();

                // Each step adds velocity times fixedDeltaTime to the current position: velocity
                // (0, 0, 20) with 0.02 s steps moves 0.4 units per step.
                MyRigidbody.MovePosition(_transform.position + velocity * Time.fixedDeltaTime);
                aliveTime += Time.fixedDeltaTime;
                // Example: with maxAlivetime 10, after 2.5 s Progress is 0.25.
                Progress = maxAlivetime > 0 ? Mathf.Clamp01(aliveTime / maxAlivetime) : 1.0f;
            }

            // On timeout the area ends with whatever HitCount it has, which may be 0.
            Stop();
        }

        protected IEnumerator _StretchRoutine(Vector3 startPosition, Vector3 targetPosition, float stretchTime, AnimationCurve stretchCurve)
        {
            float aliveTime = 0;
            // The lifetime is bounded by maxAlivetime, not stretchTime; once stretched, the area
            // holds at the curve's end value until maxAlivetime runs out.
            while (aliveTime < maxAlivetime)
            {
                yield return new WaitForFixedUpdate();

                aliveTime += Time.fixedDeltaTime;
                // Example: with stretchTime 0.5, after 0.25 s t is 0.5, and a linear curve puts
                // the area halfway. With stretchTime 0, t is 1 from the first step.
                float t = stretchTime > 0 ? Mathf.Clamp01(aliveTime / stretchTime) : 1.0f;
                Progress = stretchCurve != null ? stretchCurve.Evaluate(t) : t;
                // LerpUnclamped lets curve values above 1 overshoot past the target, and values
                // below 0 pull the area back behind the start.
                MyRigidbody.MovePosition(Vector3.LerpUnclamped(startPosition, targetPosition, Progress));
            }

            Stop();
        }

        bool IPoolable.IsAvailable()
        {
            // The pool treats an inactive area as free.
            return !IsPlaying;
        }
    }
}
