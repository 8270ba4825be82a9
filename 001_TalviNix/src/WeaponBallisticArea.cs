/*
 * Steers a pooled kinematic body toward a target point at a fixed speed and turn rate, dealing
 * damage through its DamageTrigger. Play broadcasts a flight effect, places and aims the body and
 * starts the bullet routine. The routine wires the trigger and moves the body each physics step
 * until maxAlivetime is used up. OnCollision plays hit effects and calls the hit callback. Stop,
 * reached on a hit, at the end of the routine or on destroy, unsubscribes, stops the effect and
 * deactivates the object for reuse.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(DamageTrigger))]
    public class WeaponBallisticArea : MonoBehaviour, IPoolable
    {
        [Header("General")] public bool stopOnFirstHit = true;

        public float maxAlivetime = 10.0f;

        DamageTrigger _dmgTrigger;
        Rigidbody _rigidbody;
        protected Transform _transform;
        protected Coroutine _bulletRoutine;
        protected int _clientFxId = GameFxManager.c_InvalidId;
        protected int _hitFx;
        protected PlayerEntity _owner;
        protected System.Action<DamageTrigger.CollisionData> _hitCallback;
        
        public float AliveTimeOverride => -1;

        public DamageTrigger DamageTrigger
        {
            get
            {
                if (_dmgTrigger == null)
                {
                    _dmgTrigger = GetComponent<DamageTrigger>();
                }

                return _dmgTrigger;
            }
        }

        /// <summary>
        /// Adds a Rigidbody if none exists. On first access it configures the body as kinematic and
        /// without gravity, so only MovePosition and MoveRotation move it.
        /// </summary>
        public Rigidbody MyRigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = gameObject.GetComponent<Rigidbody>();
                    if (_rigidbody == null)
                    {
                        _rigidbody = gameObject.AddComponent<Rigidbody>();
                    }

                    _rigidbody.useGravity = false;
                    _rigidbody.isKinematic = true;
                    _rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                    _rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }

                return _rigidbody;
            }
        }

        /// <summary>
        /// Tied to the GameObject's active flag, so deactivating stops the bullet routine and makes
        /// the object available to the pool.
        /// </summary>
        protected bool IsPlaying
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        void Awake()
        {
            IsPlaying = false;
            _transform = transform;
        }

        void OnDestroy()
        {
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

                if (DamageTrigger)
                {
                    DamageTrigger.CollisionEvent -= OnCollision;
                }

                // The effect is stopped only for owned areas, since Play starts one only when an
                // owner is given.
                if (_owner && _clientFxId != GameFxManager.c_InvalidId)
                {
                    GameManagers.Fx.Stop(FxTarget.Everyone, _clientFxId, null);
                }

                IsPlaying = false;
            }
        }

        public void Play(PlayerEntity owner, Vector3 startPosition, Vector3 startDirection, Vector3 target, float speed,
            float turn, System.Action<DamageTrigger.CollisionData> hitCallback, int fx = 0, int hitFx = 0)
        {
            if (IsPlaying)
            {
                Stop();
            }

            _owner = owner;
            _hitCallback = hitCallback;
            _hitFx = hitFx;

            if (owner && fx != 0)
            {
                _clientFxId = GameFxManager.UniqueFxId;
                // The effect receives start, target, and a vector holding speed in x and turn rate
                // in y.
                GameManagers.Fx.Play(FxTarget.Everyone, _clientFxId, fx,
                    new GameFxManager.PlayFxData(_owner.Id,
                        new[]
                        {
                            startPosition, target, new Vector3(speed, turn, 0.0f)
                        }));
            }

            _transform.position = startPosition;
            _transform.rotation = Quaternion.LookRotation(startDirection);

            IsPlaying = true;
            _bulletRoutine =
                StartCoroutine(_BulletRoutine(startPosition, target, speed, turn, fx));
        }

        /// <summary>
        /// Any collision with a receiver counts as a hit. Without a receiver, only floor and
        /// hard-wall layers count.
        /// </summary>
        protected void OnCollision(DamageTrigger.CollisionData data)
        {
            bool shouldHit = false;
            
            //early exit olyan célpontok esetén, amiken nem hatjuk meg a damage triggert
            if (data.receiver == null)
            {
                int layer = data.collider.gameObject.layer;
                if (layer == PhysicsUtils.c_layer_Floor ||
                    layer == PhysicsUtils.c_layer_HardWalls)
                {
                    shouldHit = true;
                }
            }
            //különbem csak akkor mehet tovább, ha ütközött entityvel.
            else
            {
                shouldHit = true;
            }
            

            if (shouldHit)
            {
                if (_owner && _hitFx != 0)
                {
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
                    Stop();
                }
            }
        }

        protected IEnumerator _BulletRoutine(Vector3 origin, Vector3 target, float speed, float turn, int clientFxType)
        {
            if (DamageTrigger)
            {
                // Owner data is set only when an owner was given; Play accepts null.
                if (_owner)
                {
                    DamageTrigger.Owner = _owner.Id;
                    DamageTrigger.TeamId = _owner.character.RoomPlayer.TeamId;
                    DamageTrigger.OwnerAvatarState = _owner.AvatarState;
                }
                DamageTrigger.CollisionEvent += OnCollision;
            }

            // Waits one frame after subscribing before moving.
            yield return null;

            float aliveTime = 0;
            while (aliveTime < maxAlivetime)
            {
                // Each physics step moves speed times fixedDeltaTime along the current forward.
                // Speed 5 with a 0.02 s step moves 0.1 units.
                MyRigidbody.MovePosition(_transform.position + (_transform.forward * speed * Time.fixedDeltaTime));
                // Turns at most turn times fixedDeltaTime degrees per step toward the target. Turn
                // 90 with a 0.02 s step gives 1.8 degrees.
                MyRigidbody.MoveRotation(Quaternion.RotateTowards(MyRigidbody.rotation,
                    Quaternion.LookRotation(target - MyRigidbody.position), turn * Time.fixedDeltaTime));

                // Lifetime counts physics steps rather than wall time. A maxAlivetime of 10 with a
                // 0.02 s step gives 500 steps.
                aliveTime += Time.fixedDeltaTime;

                yield return new WaitForFixedUpdate();
            }

            // Two more frames pass after the last move before Stop deactivates the area.
            for (int i = 0; i < 2; i++)
            {
                yield return null;
            }

            Stop();
        }

        bool IPoolable.IsAvailable()
        {
            return !IsPlaying;
        }
    }
}
