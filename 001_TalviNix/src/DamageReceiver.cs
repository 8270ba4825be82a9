/*
 * Filters incoming damage for an entity before handing it to listeners. TakeDamage first notifies
 * pre-mitigation listeners. It then drops the hit while any shield holder is registered, unless
 * breakShield is set. It also drops hits below minimumPriority, sending one perfect-dodge event if
 * SetPriority raised the bar. Any other hit returns whatever the damage-received callback
 * computes. Awake tags matching child colliders so that hits on any body part lead back here, and
 * Start takes the owning entity's id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static TalviNix.Events;

namespace TalviNix
{
    public class DamageReceiver : MonoBehaviour, IShieldable
    {
        /// <summary>
        /// Listeners return the damage actually applied, and TakeDamage passes that value on. With
        /// several subscribers, only the last one's return value comes back.
        /// </summary>
        public delegate float OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel);

        public delegate void OnDamagePremitigation(EntityId attackerId, EntityId receiverId, float damage, DamageType type, bool breakShield);

        /// <summary>
        /// A true result means the modifier was accepted. AddModifier reports this to its caller.
        /// </summary>
        public delegate bool OnModifierAdded(int modifierId, EntityId triggerId);

        [HideInInspector]
        public PlayerCollision playerCollision;

        protected PlayerEntity _playerOwner;
        public Action<DamageReceiver> OnReceiverDisabled;
        /// <summary>
        /// Copy of minimumPriority taken in Awake. ResetPriority restores it.
        /// </summary>
        protected DamagePriority _initialMinPriority;
        protected HashSet<HeroModifier_Shield> _shieldHolders;
        /// <summary>
        /// Set when SetPriority raises the threshold. The first hit that the raised threshold
        /// blocks consumes the flag and sends a perfect-dodge event.
        /// </summary>
        protected bool _dodgeWorthy;
        /// <summary>
        /// Created on the first perfect-dodge event and reused afterwards, so the player reference
        /// is captured only once.
        /// </summary>
        private EventData _pDodgeEventData;

        public HashSet<HeroModifier_Shield> ShieldHolders { get => _shieldHolders; }

        /// <summary>
        /// True while at least one distinct shield holder is registered. False before Awake creates
        /// the set.
        /// </summary>
        public bool IsShielded
        {
            get
            {
                if (this._shieldHolders == null)
                {
                    return false;
                }

                return this._shieldHolders.Count > 0;
            }
        }

        [Header("General")]
        [Range(0f, 1f)]
        public float rageMultiplier = 1f;

        [Header("Damage Filter")]
        public DamagePriority minimumPriority;
        public DamagePriority stopProjectilesUpToPriority = DamagePriority.None;
        
		[Header("Shield")]
        public bool canBeShielded = false;

        public EntityId OwnerId { get; set; }
        public PlayerEntity Player { get; set; }
        public int TeamId { get; set; }

        public event OnDamageReceived OnDamageReceivedCallback;
        
        public event OnDamagePremitigation OnDamagePremitigationCallback;
        
        public event OnModifierAdded OnModifierAddedCallback;

        protected virtual void Awake()
        {
            playerCollision = GetComponent<PlayerCollision>();

            // shield holders
            _shieldHolders = new HashSet<HeroModifier_Shield>();

            // Set playerReceiver through colliders (for projectile hit to all the body)
            Collider[] colliders = GetComponentsInChildren<Collider>();
            // Each child collider on this receiver's layer gets a DamageReceiverCollider that
            // points here. Colliders that already carry one are left alone, so an existing link to
            // another receiver is kept.
            for (int i = 0; i < colliders.Length; ++i)
            {
                if (colliders[i].gameObject.layer == gameObject.layer && colliders[i].gameObject.GetComponent<DamageReceiverCollider>() == null)
                {
                    DamageReceiverCollider col = colliders[i].gameObject.AddComponent<DamageReceiverCollider>();
                    col.receiver = this;
                }
            }

            // Captured after serialized values are loaded, so ResetPriority returns to the
            // authored threshold.
            _initialMinPriority = minimumPriority;
        }

        private void OnDisable()
        {
            if (this.OnReceiverDisabled != null)
            {
                this.OnReceiverDisabled(this);
            }
        }

        protected virtual void Start()
        {
            Entity entity = GetComponent<Entity>();
            // Without an Entity component, OwnerId keeps whatever was assigned through its setter.
            if (entity)
            {
                OwnerId = entity.Id;
            }
        }

        public virtual void ResetPriority()
        {
            _dodgeWorthy = false;
            minimumPriority = _initialMinPriority;
        }

        public virtual void SetPriority(DamagePriority priority)
        {
            // Only a strict raise arms the dodge flag. Lowering the priority or setting the same
            // value leaves the flag as it was.
            if (minimumPriority < priority)
            {
                _dodgeWorthy = true;
            }
            minimumPriority = priority;
        }

        public virtual float TakeDamage(EntityId attackerId, float value, DamageType type, DamagePriority priority, bool breakShield = false, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // Unity's overloaded null check makes a destroyed receiver count as null, so such a
            // call returns 0.
            if ((this == null) || !this.enabled)
            {
                return 0f;
            }

            // These listeners hear every hit that reaches an enabled receiver, including hits that
            // shields or priority block next.
            if (OnDamagePremitigationCallback != null)
            {
                OnDamagePremitigationCallback(attackerId, OwnerId, value, type, breakShield);
            }

            if (this.IsShielded && !breakShield)
            {
                return 0f;
            }

            // Hits below the threshold are ignored, while equal priority passes. The dodge event
            // fires only for the first blocked hit after a raise.
            if (priority < this.minimumPriority)
            {
                if (this._dodgeWorthy)
                {
                    //send perfect dodge event to the player 
                    this.SendPefectDodgeEvent();
                    this._dodgeWorthy = false;
                }
                return 0f;
            }

            // Without a subscriber, nothing can apply the damage, so 0 is returned.
            if (this.OnDamageReceivedCallback != null)
            {
                return OnDamageReceivedCallback(attackerId, value, type, rageLevel);
            }
            else
            {
                // No callback, return no damage!
                return 0f;
            }
        }

        public virtual void AddShieldHolder(HeroModifier_Shield shield)
        {
            // The HashSet ignores a second add of the same shield. Removal then clears that shield
            // completely.
            this._shieldHolders.Add(shield);
        }

        public virtual void RemoveShieldHolder(HeroModifier_Shield shield)
        {
            this._shieldHolders.Remove(shield);
        }

        /// <summary>
        /// The event needs both a PlayerCollision found in Awake and an assigned Player. Without
        /// either one, nothing is sent.
        /// </summary>
        private void SendPefectDodgeEvent()
        {
            if (playerCollision == null)
            {
                return;
            }

            if (Player == null)
            {
                return;
            }

            if (this._pDodgeEventData == null)
            {
                this._pDodgeEventData = new EventData()
                {
                    player = Player.character.RoomPlayer
                };
            }
            GameManagers.Events.Trigger("PlayerPerfectEvade", this._pDodgeEventData);
        }

        /// <summary>
        /// A single receiver, so the action runs once, on this instance. A null action is skipped.
        /// </summary>
        public void ToEachDamageReceiver(Action<DamageReceiver> action)
        {
            if (action != null)
            {
                action(this);
            }
        }

        public bool ShieldedBy(HeroModifier_Shield shieldholder)
        {
            if (_shieldHolders == null)
            {
                return false;
            }

            return this._shieldHolders.Contains(shieldholder);
        }

        /// <summary>
        /// Returns false when no listener is subscribed or when the listener declines the modifier.
        /// </summary>
        public bool AddModifier(EntityId fromId, int modifierId)
        {
            if (OnModifierAddedCallback != null && OnModifierAddedCallback(modifierId, fromId))
            {
                return true;
            }
            return false;
        }
    }
}
