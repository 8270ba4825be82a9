/*
 * Base class for an item's effect object attached to an avatar state. Each instance joins a static
 * list in Awake and leaves it in OnDestroy, so Instances holds every live effect. Create only
 * instantiates. Setup then stores the item id and owner, sets the parameters key, parents the
 * object under the owner's transform, and records the owner's room player for action data.
 * Subclasses report results through SendEffectEvent, which the owner state routes by item id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AvatarItemEffect : MonoBehaviour
    {
        public class EventData : IEventData
        {
            // Helper constant data
            public static EventData c_Empty = new EventData();
            public ushort[] ids;
            public float[] data;

            /// <summary>
            /// A zero count leaves that array null.
            /// </summary>
            public EventData(int numIds, int numData)
            {
                if (numIds != 0)
                    ids = new ushort[numIds];

                if (numData != 0)
                    data = new float[numData];
            }

            public EventData()
            {
            }
        }

        public enum Process
        {
            Attack,
            ReceiveAttack,
            Steal,
            Get100RPStart,
            Get100RPStop,
            ReceiveStolenRagepoints,
            ReceiveStoleTotalRagepointsPercentage,
            AutoBlock,
            ReceiveAttackStop
        };

        private static List<AvatarItemEffect> _instances;
        public static List<AvatarItemEffect> Instances
        {
            get { return _instances; }
        }

        public int itemId = 0;
        protected AvatarState _ownerState;
        public Assets.DataAssetReference parameters;
        protected ItemParameters _parameters;
        protected int _parametersIdx = -1;
        protected Events.EventData _actionData = new Events.EventData();

        public AvatarState AvatarState { get { return _ownerState; } }

        /// <summary>
        /// The list is created by the first effect to wake.
        /// </summary>
        protected virtual void Awake()
        {
            if (_instances == null)
                _instances = new List<AvatarItemEffect>();

            _instances.Add(this);
        }

        protected virtual void OnDestroy()
        {
            if (_instances != null)
                _instances.Remove(this);
        }

        public virtual void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            this.itemId = itemId;
            _ownerState = owner;
            // This overwrites the serialized reference's name with the key passed in by the
            // caller.
            parameters.name = paramsKey;

            transform.parent = owner.transform;
            transform.Defaults(true, true, true);

            _actionData.player = owner.player.character.RoomPlayer;
        }

        public virtual void Cleanup()
        {
        }

        public virtual void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
        }

        /// <summary>
        /// The event is dropped silently when no owner is set or the owner has been destroyed,
        /// since a destroyed Unity object tests false.
        /// </summary>
        protected virtual void SendEffectEvent(int eventId, IEventData data = null)
        {
            if (_ownerState)
                _ownerState.TriggerItemEffectEvent(itemId, eventId, data);
        }

        /// <summary>
        /// Returns an unparented instance; a null prefab is logged and returns null.
        /// </summary>
        public static AvatarItemEffect Create(AvatarItemEffect prefab)
        {
            if (prefab)
            {
                return Instantiate(prefab.gameObject).GetComponent<AvatarItemEffect>();
            }
            else
            {
                Debug.LogError("Item Effect prefab null reference!");
                return null;
            }
        }

        /// <summary>
        /// By default every damage event is accepted.
        /// </summary>
        public virtual bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            return true;
        }

        /// <summary>
        /// By default the effect is placed infinitely far from any damage.
        /// </summary>
        public virtual float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            return float.MaxValue;
        }

        public ItemParameters GetGadgetParams()
        {
            return _parameters;
        }
    }
}
