/*
 * Base class for an item an avatar carries, created from a prefab and kept by id in Avatar. Setup
 * links the item to its avatar, asks the avatar state to create the matching item effect when this
 * client is master, and subscribes to the geometry's animator events. Terminate removes that
 * subscription and destroys the object. Effect events for the item are relayed to
 * OnItemEffectEventReceived, and the action methods are empty hooks for subclasses.
 */
using System;
using UnityEngine;

namespace TalviNix
{
    public class AvatarItem : MonoBehaviour
    {
        /// <summary>
        /// Values travel as plain ints and are cast back in Avatar.ItemEventHandler, so reordering
        /// members changes their meaning; ItemAdded is 0.
        /// </summary>
        public enum ItemEvent
        {
            ItemAdded,
            ItemRemoved,
            EffectCommandId,
            EffectCommandParams,
            ConsumeRagepoints,
            ToLocal,
            ToRemote,
            SpecialAction,
            BlockModifiers
        };

        [Header("Parameters")]

        public Assets.DataAssetReference parameters;

        [Header("Server effect")]
        public Assets.PrefabAssetReference itemEffect;

        [HideInInspector]
        public int id = -1;

        public class EffectCommandEventData : IEventData
        {
            public ushort commandId;
        }

        /// <summary>
        /// c_Empty is one shared instance with both arrays null, so a change made to it reaches
        /// every user.
        /// </summary>
        public class EffectParamsEventData : EffectCommandEventData
        {
            // Helper constant data
            public static EffectParamsEventData c_Empty = new EffectParamsEventData();

            public ushort[] ids;
            public float[] data;

            /// <summary>
            /// A zero count leaves the matching array null rather than empty.
            /// </summary>
            public EffectParamsEventData(int numIds, int numData)
            {
                if (numIds != 0)
                    ids = new ushort[numIds];

                if (numData != 0)
                    data = new float[numData];
            }

            public EffectParamsEventData()
            {
            }
        }

        protected Transform _transform;
        protected Avatar _avatar;

        protected ItemParameters _parameters;

        protected EffectCommandEventData _commandIdEventData = new EffectCommandEventData();

        public ItemParameters Parameters { get { return _parameters; } }

        public Action<int, IEventData> OnItemEffectEventReceived;

        /// <summary>
        /// Follows the same pattern as AvatarBehaviour.CreateBehaviour: the name is copied from the
        /// prefab, the parent is optional, and a null prefab is logged and returns null.
        /// </summary>
        public static AvatarItem CreateItem(AvatarItem prefab, Transform parent)
        {
            if (prefab)
            {
                AvatarItem item = Instantiate(prefab.gameObject).GetComponent<AvatarItem>();
                item.gameObject.name = prefab.gameObject.name;
                if (parent)
                    item.transform.SetParent(parent);

                item.transform.Defaults(true, true, true);
                return item;
            }
            else
            {
                Debug.LogError("Item prefab null reference!");
                return null;
            }
        }

        /// <summary>
        /// id must be assigned before this runs, because the master registers the effect under it;
        /// Avatar.AddItem does so. The avatar's AvatarState and Geometry must also already be set.
        /// </summary>
        public virtual void Setup(Avatar avatar)
        {
            _transform = transform;
            _avatar = avatar;

            if (_avatar.AvatarState.isMaster)
            {
                _avatar.AvatarState.AddItemEffect(id, itemEffect.name, parameters.name);
            }

            _avatar.Geometry.OnAnimatorEvent += OnAnimatorEvent;
        }

        public virtual void PlayAction(int actionId)
        {
        }

        public virtual bool IsActionPlaying(int actionId)
        {
            return false;
        }

        /// <summary>
        /// Everything the item is doing is stopped before the requested action starts.
        /// </summary>
        public virtual void PlayOverrideAll(int actionId)
        {
            Stop();
            PlayAction(actionId);
        }

        public virtual void StopAction(int actionId)
        {
            IsActionPlaying(actionId);
        }

        public virtual void AbortAction(int actionId)
        {
        }

        public virtual bool CanBeInterruptedBy(int actionId)
        {
            return true;
        }

        public virtual bool IsPlaying()
        {
            return false;
        }

        public virtual void Stop()
        {
        }

        public virtual void Target(Vector3 pos)
        {
        }

        /// <summary>
        /// The avatar's Geometry must still exist so the animator subscription from Setup can be
        /// removed.
        /// </summary>
        public virtual void Terminate()
        {
            _avatar.Geometry.OnAnimatorEvent -= OnAnimatorEvent;
            Destroy(gameObject);
        }

        public virtual void OnAnimatorEvent(string name)
        {
        }

        public virtual void OnItemEvent(int eventId, IEventData data)
        {
        }

        public virtual void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            if (OnItemEffectEventReceived != null)
                OnItemEffectEventReceived(effectEvent, data);
        }

        public virtual void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
        }

        /// <summary>
        /// By default the item reports no active damage, with DamageType.Unknown.
        /// </summary>
        public virtual bool GetActiveDamage(out DamageType dmgType)
        {
            dmgType = DamageType.Unknown;
            return false;
        }
    }
}
