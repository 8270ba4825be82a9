/*
 * Turns trigger contacts into damage on DamageReceivers and raises collision and damage events.
 * OnTriggerEnter calls ColliderCheck. ColliderCheck filters by enabled state, a start delay, a
 * tag, the layer mask, team and owner, and a line-of-sight test to the owner. It then records each
 * new receiver in _activeReceivers and _affectedReceivers. Non-continuous rates deal damage inside
 * ColliderCheck, while Continuous rate leaves damage to Update, which visits one tracked receiver
 * per frame. OnTriggerExit drops a receiver once none of its colliders remain, and OnEnable must
 * run first because it creates the collections these methods use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class DamageTrigger : MonoBehaviour
    {
        /// <summary>
        /// Payload handed to CollisionEvent: the collider touched, its receiver (null for floor,
        /// walls or colliders without a DamageReceiverCollider), the contact point and this
        /// trigger.
        /// </summary>
        public class CollisionData
        {
            public Collider collider;
            public DamageReceiver receiver;
            public Vector3 collisionPoint;
            public DamageTrigger trigger;
        }

        /// <summary>
        /// Handlers get the amount actually dealt, and the delegate call's return value becomes
        /// Hit; with several handlers C# returns the last one's result.
        /// </summary>
        public delegate bool DamageDelegate(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage);

        /// <summary>
        /// Per-receiver tracking: a receiver can overlap through several DamageReceiverColliders at
        /// once and stays tracked until all of them have exited or gone inactive, while
        /// lastDamageTime paces Continuous damage.
        /// </summary>
        public class AffectedReceiver
        {
            // Last tick we've damaged the owner
            public float lastDamageTime;
            // The hash of colliders contributing to the damageReceiver presence
            private HashSet<DamageReceiverCollider> _collidersHash;

            public AffectedReceiver()
            {
                _collidersHash = new HashSet<DamageReceiverCollider>();
            }

            public int GetCollidersCount()
            {
                return _collidersHash.Count;
            }

            /// <summary>
            /// Purges colliders that are destroyed (Unity null), disabled or inactive in the
            /// hierarchy, then reports whether any remain; callers drop the receiver when this
            /// returns false.
            /// </summary>
            public bool CheckColliders()
            {
                _collidersHash.RemoveWhere(c => c == null || !c.isActiveAndEnabled || !c.gameObject.activeInHierarchy);
                return _collidersHash.Count > 0;
            }

            public void AddCollider(DamageReceiverCollider col)
            {
                if (!_collidersHash.Contains(col))
                    _collidersHash.Add(col);
            }

            public void RemoveCollider(DamageReceiverCollider col)
            {
                if (_collidersHash.Contains(col))
                    _collidersHash.Remove(col);
            }

            public void RemoveAllColliders()
            {
                _collidersHash.Clear();
            }
        }

        protected AvatarState _ownerState;
        [Space]
        public int damage = 10;
        /// <summary>
        /// Used by _ApplyDamage only when no explicit multiplier is passed; the Continuous path in
        /// Update passes elapsed seconds instead, so this value does not apply there.
        /// </summary>
        public float damageMultiplier = 1f;
        [Space]
        public DamageType damageType;
        public DamageRate damageRate;
        public HeroRageLevel rageLevel;
        /// <summary>
        /// Seconds between damage ticks for Continuous rate; it also back-dates a new receiver's
        /// lastDamageTime so that its first tick is due at once.
        /// </summary>
        public float rate = 0.33f;
        public DamagePriority priority = DamagePriority.Medium;
        /// <summary>
        /// When set, colliders carrying this tag are ignored.
        /// </summary>
        public string dontCollideWithTag = "";

        /// <summary>
        /// CollisionData template that will be passed in the subsequent collision event of this trigger.
        /// !!!If using this, be sure to cache your values and reset them accordingly after every collision event.
        /// </summary>
        public CollisionData customData;
        public int rage;
        public bool breakShield;
        [Space]
        public LayerMask layerMask;
        /// <summary>
        /// Layers that block the line from a receiver to the owner in _CheckCollision; a hit on
        /// them discards the contact.
        /// </summary>
        public LayerMask blockingLayerMask;
        /// <summary>
        /// When set, CollisionEvent fires only for contacts that ColliderCheck marks valid.
        /// </summary>
        public bool requireDamageToCollide;
        /// <summary>
        /// Makes contacts on the floor and hard-wall layers count as valid even though they carry
        /// no receiver.
        /// </summary>
        public bool floorAlwaysValid;
        /// <summary>
        /// Round-robin cursor into _affectedReceivers, advanced by Update.
        /// </summary>
        private int _activeColliderIdx;
        /// <summary>
        /// Invoked just before TakeDamage on every damage application, including ones that end up
        /// dealing zero.
        /// </summary>
        public Action<DamageTrigger, DamageReceiver> OnPreApplyDamageEvent;

        /// <summary>
        /// Removing before adding keeps one handler from being registered twice, so repeated
        /// subscription still invokes it once per damage.
        /// </summary>
        public event DamageDelegate DamageEvent
        {
            add
            {
                _damageEvent -= value;
                _damageEvent += value;
            }
            remove
            {
                _damageEvent -= value;
            }
        }

        /// <summary>
        /// Same remove-then-add guard as DamageEvent against duplicate handlers.
        /// </summary>
        public event Action<CollisionData> CollisionEvent
        {
            add
            {
                _collisionEvent -= value;
                _collisionEvent += value;
            }
            remove
            {
                _collisionEvent -= value;
            }
        }

        /// <summary>
        /// Latches: once true, further sets are ignored until ResetHit, or the Free/Continuous
        /// reset in _ApplyDamage, clears the backing field.
        /// </summary>
        public bool Hit
        {
            get { return _hit; }
            set
            {
                if (_hit)
                    return;

                _hit = value;
            }
        }

        /// <summary>
        /// Looks the AvatarState up lazily on the owner's GameObject and caches it; it returns null
        /// while the owner has no GameObject.
        /// </summary>
        public AvatarState OwnerAvatarState
        {
            get
            {
                if (_ownerState != null)
                    return _ownerState;

                GameObject ownerGameObject = _owner.GameObject;
                if (ownerGameObject)
                {
                    OwnerAvatarState = ownerGameObject.GetComponent<AvatarState>();
                }

                return _ownerState;
            }
            set
            {
                _ownerState = value;
            }
        }
        public float LastDamageDealt { get; protected set; }
        /// <summary>
        /// Seconds after the last ResetTargets during which ColliderCheck ignores every contact.
        /// </summary>
        public float HostilityActivationDelay { get; set; }

        /// <summary>
        /// One instance shared by every DamageTrigger and overwritten on each damage application
        /// before the events are raised.
        /// </summary>
        protected static Events.DamageEventData _damageEventData = new Events.DamageEventData();

        private Rigidbody _rigidbody;
        private Transform _transform;
        /// <summary>
        /// Time of the last ResetTargets, which starts the hostility delay window.
        /// </summary>
        protected float _activationTime;
        private EntityId _owner = EntityId.Invalid;
        private bool _hit = false;
        /// <summary>
        /// Cached result of the owner lookup in _CheckCollision.
        /// </summary>
        private Entity _ownerEntity = null;
        /// <summary>
        /// Dictionary for lookup and list for indexed round-robin; every add and remove path
        /// updates both so they hold the same receivers.
        /// </summary>
        private Dictionary<DamageReceiver, AffectedReceiver> _activeReceivers;
        private List<DamageReceiver> _affectedReceivers;

        private event DamageDelegate _damageEvent;
        private event Action<CollisionData> _collisionEvent;

        public EntityId Owner
        {
            get
            {
                return _owner;
            }

            set
            {
                _owner = value;
            }
        }
        public int TeamId { get; set; }

        protected virtual void Awake()
        {
            
        }
        /// <summary>
        /// The collections are created once and then reused; each enable clears prior targets and
        /// restarts the hostility delay through ResetTargets.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_activeReceivers == null)
            {
                _activeReceivers = new Dictionary<DamageReceiver, AffectedReceiver>();
            }
            if (_affectedReceivers == null)
            {
                _affectedReceivers = new List<DamageReceiver>();
            }

            ResetTargets();
            _transform = transform;
            _rigidbody = GetComponent<Rigidbody>();
        }
        /// <summary>
        /// Forgets all tracked receivers so each can be damaged again on its next contact, and
        /// clears the hit latch.
        /// </summary>
        public void ResetTargets()
        {
            _activeReceivers.Clear();
            _affectedReceivers.Clear();
            _activationTime = Time.time;
            ResetHit();
        }
        public void ResetHit()
        {
            _hit = false;
        }

        /// <summary>
        /// valid tells the caller whether the contact counted; OnTriggerEnter discards it.
        /// </summary>
        public virtual void ColliderCheck(Collider other, out bool valid)
        {
            valid = false;

            if (!enabled) return;

            // Example: with a delay of 0.5 and activation at 10.0, contacts before 10.5 are
            // ignored.
            if (Time.time - _activationTime < HostilityActivationDelay)
            {
                return;
            }

            if (!string.IsNullOrEmpty(dontCollideWithTag) && other.CompareTag(dontCollideWithTag))
            {
                return;
            }

            // LayerMask converts to an int bit field, so layer 8 is tested as bit value 256.
            if (((1 << other.gameObject.layer) & layerMask) != 0)
            {
                bool sendEvent = true;
                DamageReceiver damageReceiver = null;
                int col_layer = other.gameObject.layer;
                // Floor and hard walls never get damage or tracking; they only produce a collision
                // event, which counts as valid when floorAlwaysValid is set.
                if (col_layer == PhysicsUtils.c_layer_Floor || col_layer == PhysicsUtils.c_layer_HardWalls)
                {
                    if (floorAlwaysValid)
                        valid = true;
                }
                else
                {
                    DamageReceiverCollider col = other.gameObject.GetComponent<DamageReceiverCollider>();
                    if (col)
                        damageReceiver = col.receiver;

                    // A receiver hidden from the owner behind blockingLayerMask geometry is
                    // ignored entirely, while a contact without a receiver passes.
                    if (!_CheckCollision(damageReceiver))
                        return;

                    if (damageReceiver)
                    {
                        // A receiver on the same team, or one belonging to the owner, gets no
                        // damage and no event.
                        if (damageReceiver.TeamId == TeamId ||
                            _owner == damageReceiver.OwnerId) // check if in same team
                        {
                            return;
                        }

                        AffectedReceiver affectedReceiver;
                        if (!_activeReceivers.TryGetValue(damageReceiver, out affectedReceiver))
                        {
                            affectedReceiver = new AffectedReceiver();
                            affectedReceiver.AddCollider(col);
                            // Back-dating by rate makes the first Update check see a span of at
                            // least rate; for example, entry at 10.0 with rate 0.33 stores 9.67.
                            affectedReceiver.lastDamageTime = Time.time - rate;
                            _activeReceivers.Add(damageReceiver, affectedReceiver);
                            _affectedReceivers.Add(damageReceiver);

                            // Only a receiver's first registration marks the contact valid; extra
                            // colliders of an already tracked receiver just join its set.
                            valid = true;
                        }
                        else
                        {
                            affectedReceiver.AddCollider(col);
                        }
                    }

                    // Free rate damages on every entry, even for receivers already tracked; with a
                    // null receiver _ApplyDamage returns false.
                    if (valid || damageRate == DamageRate.Free)
                    {
                        if (damageRate != DamageRate.Continuous)
                        {
                            valid = _ApplyDamage(damageReceiver);
                        }
                        else
                        {
                            // Continuous damage comes from Update, so this contact raises no
                            // collision event.
                            sendEvent = false;
                        }
                    }
                }

                if (sendEvent)
                {
                    // Reduces to valid || !requireDamageToCollide.
                    if (requireDamageToCollide && valid || !requireDamageToCollide)
                    {
                        CollisionData collisionData;
                        if (customData != null)
                        {
                            collisionData = customData;
                        }
                        else
                        {
                            collisionData = new CollisionData();
                        }

                        // The rigidbody position is preferred when present, and the contact point
                        // is the closest point on the other collider to that position.
                        Vector3 pos = _rigidbody == null ? _transform.position : _rigidbody.position;
                        collisionData.collider = other;
                        collisionData.receiver = damageReceiver;
                        collisionData.trigger = this;
                        if (damageReceiver)
                        {
                            collisionData.collisionPoint = other.ClosestPoint(pos);
                        }
                        else
                        {
                            collisionData.collisionPoint = pos;
                        }

                        if (_collisionEvent != null)
                            _collisionEvent.Invoke(collisionData);
                    }
                }
            }
        }

        public virtual void OnTriggerEnter(Collider other)
        {
            bool _;
            ColliderCheck(other, out _);
        }

        /// <summary>
        /// Returns false only when blockingLayerMask geometry lies on a level line from the
        /// receiver to the owner entity, whose position is moved to the receiver's height; a
        /// missing receiver, owner or owner entity passes.
        /// </summary>
        private bool _CheckCollision(DamageReceiver receiver)
        {
            if (receiver == null)
            {
                return true;
            }
            if (_owner == EntityId.Invalid)
            {
                return true;
            }

            if (_ownerEntity == null)
            {
                // Cached after the first successful lookup.
                _ownerEntity = Entity.FindEntityObject<Entity>(_owner);
            }
            if (_ownerEntity == null)
            {
                return true;
            }

            if (Physics.Linecast(receiver.transform.position, _ownerEntity.transform.position.WithY(receiver.transform.position.y), blockingLayerMask))
                return false;
            
            return true;
        }

        /// <summary>
        /// Free-rate triggers skip this, so their receivers stay tracked until ResetTargets.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (!enabled) return;
            if (damageRate == DamageRate.Free) return;

            if (((1 << other.gameObject.layer) & layerMask) != 0)
            {
                var col = other.GetComponent<DamageReceiverCollider>();
                if (col && col.receiver)
                {
                    AffectedReceiver affectedReceiver;
                    if (_activeReceivers.TryGetValue(col.receiver, out affectedReceiver))
                    {
                        // remove this collider from list of active colliders
                        affectedReceiver.RemoveCollider(col);
                        // check if this object has colliders active still
                        if (!affectedReceiver.CheckColliders())
                        {
                            _activeReceivers.Remove(col.receiver);
                            _affectedReceivers.Remove(col.receiver);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one receiver per frame, so with N receivers each is visited every N frames;
        /// damage is scaled by the real elapsed span so the total does not depend on N.
        /// </summary>
        private void Update()
        {
            if (_affectedReceivers.Count > 0 && damageRate == DamageRate.Continuous)
            {
                // The cursor advances before use; with 3 receivers it goes from 2 back to 0.
                _activeColliderIdx = (_activeColliderIdx + 1) % _affectedReceivers.Count;
                float time = Time.time;

                AffectedReceiver affectedReceiver = null;
                if (_activeReceivers.TryGetValue(_affectedReceivers[_activeColliderIdx], out affectedReceiver))
                {
                    bool removeFromList = false;

                    // A receiver that is gone or inactive is dropped along with all of its
                    // colliders.
                    if (_affectedReceivers[_activeColliderIdx] == null ||
                        !_affectedReceivers[_activeColliderIdx].enabled ||
                        !_affectedReceivers[_activeColliderIdx].gameObject.activeInHierarchy)
                    {
                        removeFromList = true;
                        affectedReceiver.RemoveAllColliders();
                    }
                    else if (!affectedReceiver.CheckColliders())
                    {
                        removeFromList = true;
                    }

                    if (!removeFromList)
                    {
                        // The span becomes the multiplier, so damage acts as a per-second amount:
                        // damage 10 and a span of 0.4 deal 4.
                        float dmgTimeSpan = time - affectedReceiver.lastDamageTime;
                        if (dmgTimeSpan >= rate)
                        {
                            _ApplyDamage(_affectedReceivers[_activeColliderIdx], dmgTimeSpan);
                            affectedReceiver.lastDamageTime = time;
                        }
                    }
                    else
                    {
                        // Removing from both keeps the dictionary and the list in step.
                        _activeReceivers.Remove(_affectedReceivers[_activeColliderIdx]);
                        _affectedReceivers.RemoveAt(_activeColliderIdx);
                    }
                }
            }
        }

        /// <summary>
        /// A negative multiplier is the sentinel for using damageMultiplier.
        /// </summary>
        protected virtual bool _ApplyDamage(DamageReceiver receiver, float multiplier = -1f)
        {
            if (receiver == null)
            {
                return false;
            }
            // Runs before TakeDamage, so handlers see the trigger's fields before damage is
            // computed from them.
            if (OnPreApplyDamageEvent != null)
            {
                OnPreApplyDamageEvent.Invoke(this, receiver);
            }

            if (multiplier < 0f)
            {
                multiplier = damageMultiplier;
            }
            // LastDamageDealt holds what TakeDamage reports as dealt, and it drives the return
            // value and the events.
            LastDamageDealt = receiver.TakeDamage(_owner, damage * multiplier, damageType, priority, breakShield, rageLevel);
            _damageEventData.player = receiver.Player ? receiver.Player.character.RoomPlayer : null;
            _damageEventData.trigger = this;
            _damageEventData.receiver = receiver;
            _damageEventData.damage = LastDamageDealt;
            GameManagers.Events?.Trigger("AttackDamage", _damageEventData);
            // Hit handlers run only while the latch is clear; for Free and Continuous it is
            // cleared right after, so AttackHit can fire on every application.
            if (!_hit)
            {
                if (_damageEvent != null)
                    Hit = _damageEvent.Invoke(this, receiver, LastDamageDealt);

                if (Hit)
                    GameManagers.Events?.Trigger("AttackHit", _damageEventData);

                if (damageRate == DamageRate.Free || damageRate == DamageRate.Continuous)
                    _hit = false;
            }
            // Zero damage dealt reports the contact to ColliderCheck as not valid.
            if (LastDamageDealt == 0f)
            {
                return false;
            };
            return true;
        }
    }
}
