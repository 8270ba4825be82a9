/*
 * Runs a pooled projectile that moves by a MotionBehaviour and damages through a DamageTrigger.
 * Play subscribes to collisions, sets up the motion and broadcasts a flight effect, then activates
 * the object and starts a routine. That routine starts the motion and calls Stop when maxAlivetime
 * runs out. Stop also runs when the motion ends, on a qualifying collision, or on destroy. It
 * unsubscribes, stops the flight effect and deactivates the object, which returns it to the pool
 * and invokes endOfLifeCallback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(DamageTrigger))]
    public class Projectile : MonoBehaviour, IPoolable
    {
        [Header("General")]
        public bool stopOnFirstHit = true;

        public bool playHitFxOnFloorCollision = true;
        /// <summary>
        /// Set by OnCollision on a floor or hard-wall hit. It changes the stop position sent to the
        /// effect and forces a stop.
        /// </summary>
        private bool floorCollision = false;
        public float maxAlivetime = 5.0f;
        public Action<Projectile> endOfLifeCallback;

        /// <summary>
        /// The cached components behind the lazy properties are filled on first access through
        /// GetComponent.
        /// </summary>
        protected ModifierTrigger _modTrigger;
        protected DamageTrigger _dmgTrigger;
        protected MotionBehaviour _motion;
        protected Coroutine _projectileRoutine;
        protected int _clientFxId = GameFxManager.c_InvalidId;
        protected int _hitFx;
        protected PlayerEntity _owner;
        protected System.Action<DamageTrigger.CollisionData> _hitCallback;

        protected GameFxManager.StopFxData _stopFxData;

        protected virtual void Awake()
        {
            IsPlaying = false;
        }

        protected virtual void OnDestroy()
        {
            Stop();
        }

        public float AliveTimeOverride
        {
            get { return -1; }
        }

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

        public MotionBehaviour Motion
        {
            get
            {
                if (_motion == null)
                {
                    _motion = GetComponent<MotionBehaviour>();
                }

                return _motion;
            }
        }

        public ModifierTrigger ModTrigger
        {
            get
            {
                if (_modTrigger == null)
                {
                    _modTrigger = GetComponent<ModifierTrigger>();
                }
                return _modTrigger;
            }
        }

        public bool UseExactDamageNumberValue { get; set; }

        /// <summary>
        /// Playing state is the GameObject's active flag, so deactivating it also halts this
        /// component's coroutines and lets the pool reuse it.
        /// </summary>
        public bool IsPlaying
        {
            get => gameObject.activeSelf;
            protected set => gameObject.SetActive(value);
            
        }

        /// <summary>
        /// Does nothing when not playing. It also does nothing when the effect manager is missing,
        /// and the object then stays active.
        /// </summary>
        public virtual void Stop()
        {
            if (IsPlaying)
            {
                if (GameManagers.Fx == null)
                {
                    return;
                }

                Motion.Stop();
                Motion.OnMotionEnded -= MotionEnded;
                if (_projectileRoutine != null)
                {
                    StopCoroutine(_projectileRoutine);
                }

                if (DamageTrigger)
                {
                    DamageTrigger.CollisionEvent -= OnCollision;
                }

                if (_clientFxId != GameFxManager.c_InvalidId)
                {
                    // After a floor or wall collision, the stop position is 1000 units below the
                    // projectile. Otherwise it is the current position.
                    _stopFxData = new GameFxManager.StopFxData(
                        new Vector3[]
                        {
                            transform.position.WithY(transform.position.y +
                                                     (floorCollision ? -1000 : 0))
                        });

                    GameManagers.Fx.Stop(FxTarget.Everyone, _clientFxId,
                        _stopFxData);
                }

                IsPlaying = false;
                if (endOfLifeCallback != null)
                {
                    endOfLifeCallback.Invoke(this);
                }
            }
        }

        public virtual void Play(Entity owner, Vector3[] motionParameters,
            Action<DamageTrigger.CollisionData> hitCallback, int fx = 0,
            int hitFx = 0, Vector2[] projFxData2 = null)
        {
            // A projectile reused while in flight is stopped first, which unsubscribes its
            // handlers so they are not added twice.
            if (IsPlaying)
            {
                Stop();
            }
            floorCollision = false;
            _owner = owner as PlayerEntity;

            if (DamageTrigger)
            {
                if (_owner)
                {
                    DamageTrigger.Owner = _owner.Id;
                }
                DamageTrigger.CollisionEvent += OnCollision;
            }

            _hitCallback = hitCallback;
            _hitFx = hitFx;

            // On failure this returns before activation, so the object stays inactive and no
            // routine runs.
            if (!Motion.Setup(motionParameters))
            {
                Debug.LogError("Motion setup failed! " + gameObject.name);
                return;
            }

            if (fx != 0)
            {
                // A fresh effect id is assigned only when fx is nonzero. Stop stops the effect
                // under whichever id was assigned last.
                _clientFxId = GameFxManager.UniqueFxId;
                EntityId id = EntityId.Invalid;
                if (_owner)
                {
                    id = _owner.Id;
                }

                GameManagers.Fx.Play(FxTarget.Everyone, _clientFxId, fx,
                    new GameFxManager.PlayFxData(id, motionParameters, projFxData2));
            }

            IsPlaying = true;
            _projectileRoutine = StartCoroutine(_ProjectileRoutine(fx));
        }

        /// <summary>
        /// A collision without a receiver counts only on floor or hard-wall layers. With a receiver
        /// it counts when the trigger priority is at least the receiver's minimum, so priority 2
        /// against minimum 3 is ignored.
        /// </summary>
        protected void OnCollision(DamageTrigger.CollisionData data)
        {
            bool shouldHit = false, forceStop = false;
            
            //early exit olyan célpontok esetén, amiken nem hatjuk meg a damage triggert
            if (data.receiver == null)
            {
                int layer = data.collider.gameObject.layer;
                if (layer == PhysicsUtils.c_layer_Floor ||
                    layer == PhysicsUtils.c_layer_HardWalls)
                {
                    floorCollision = true;
                    shouldHit = true;
                }
            }
            //különbem csak akkor mehet tovább, ha ütközött entityvel.
            else
            {
                // Checked before the priority test, so a receiver can force a stop even when the
                // collision does not count as a hit. The stop only happens when shouldHit is true.
                forceStop = _CheckForceStop(data);
                
                shouldHit = DamageTrigger.priority >= data.receiver.minimumPriority;
            }

            if (shouldHit)
            {
                if (_hitFx != 0)
                {
                    if (!floorCollision || playHitFxOnFloorCollision)
                    {
                        EntityId id = EntityId.Invalid;
                        GameFxManager.DamageFxData damageData = null;
                        if (DamageTrigger.OwnerAvatarState)
                        {
                            id = DamageTrigger.OwnerAvatarState.Id;
                            
                            // The number shown is LastDamageDealt when UseExactDamageNumberValue
                            // is set. Otherwise it is damage times damageMultiplier, rounded, so
                            // 10 times 1.3 shows 13. Bots and receiverless collisions show no
                            // number.
                            if ((UseExactDamageNumberValue
                                     ? (int) _dmgTrigger.LastDamageDealt
                                     : _dmgTrigger.damage) > 0
                                && !DamageTrigger.OwnerAvatarState.player.character.RoomPlayer.IsBot()
                                && data.receiver != null)
                            {
                                damageData = new GameFxManager.DamageFxData()
                                {
                                    dmgType = (int) _dmgTrigger.damageType,
                                    damage = (UseExactDamageNumberValue
                                        ? (int) _dmgTrigger.LastDamageDealt
                                        : Mathf.RoundToInt(
                                            _dmgTrigger.damage *
                                            _dmgTrigger.damageMultiplier))
                                };
                            }

                        }

                        GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId,
                            _hitFx,
                            new GameFxManager.PlayFxData(
                                id,
                                new Vector3[] { data.collisionPoint, transform.forward },
                                null, damageData));
                    }
                }

                if (_hitCallback != null)
                {
                    _hitCallback.Invoke(data);
                }

                // Floor and wall collisions end the flight even when stopOnFirstHit is false.
                if ((stopOnFirstHit || floorCollision) || forceStop)
                {
                    Stop();
                }
            }
        }

        protected virtual bool _CheckForceStop(DamageTrigger.CollisionData data)
        {
            // Stops when the trigger priority does not exceed the receiver's
            // stopProjectilesUpToPriority.
            return DamageTrigger.priority <= data.receiver.stopProjectilesUpToPriority;
        }

        /// <summary>
        /// Motion starts one frame after Play. The lifetime is timed from that point, and the
        /// motion-ended subscription made here is removed again in Stop.
        /// </summary>
        protected IEnumerator _ProjectileRoutine(int clientFxType)
        {
            yield return null;
            Motion.Play();
            Motion.OnMotionEnded += MotionEnded;
            float aliveTime = Time.time;
            yield return new WaitWhile(() => Time.time - aliveTime < maxAlivetime);
            Stop();
        }

        protected void MotionEnded(MotionBehaviour m)
        {
            Stop();
        }

        bool IPoolable.IsAvailable()
        {
            return !IsPlaying;
        }
    }
}
