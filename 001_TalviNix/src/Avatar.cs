/*
 * Base avatar component that owns an avatar's items, behaviours, geometry, sounds and HUD, and
 * routes events between them. Items live in a dictionary keyed by id and behaviours in a list.
 * Each is created under a child transform made on first use and is given this avatar through
 * Setup. Resource changes go to every item and behaviour, external item events add or remove items
 * before reaching the item, and animation events go to the geometry. LoadAvatar fires the setup
 * callback once and subscribes to the match countdown; UnloadAvatar removes that subscription,
 * terminates items and behaviours, and destroys the attached objects.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace TalviNix
{
    public class Avatar : MonoBehaviour
    {
        [Header("General")]
        public int type;
        /// <summary>
        /// This is assigned in Awake, so it refers to whichever Avatar woke most recently.
        /// </summary>
        public static Avatar avatarInstance = null;

        /// <summary>
        /// 0xff sets all eight low bits.
        /// </summary>
        public const int c_AbilityFlagsAll = 0xff;

        protected AvatarState _avatarState;
        protected AvatarWeapon _weapon;
        protected AvatarGeometry _geometry;
        protected AvatarHud _hud;

        public Action OnSetupReady;

        public Action<int, IEventData> OnTriggerAvatarEvent;
        public Action<int, int, IEventData> OnTriggerItemEvent;

        protected Dictionary<int, AvatarItem> _items = new Dictionary<int, AvatarItem>();
        protected List<AvatarBehaviour> _behaviours = new List<AvatarBehaviour>();
        protected AvatarSounds _sounds;

        int _itemIdHelper = 0;

        /// <summary>
        /// With no state attached, the avatar is treated as local.
        /// </summary>
        public bool IsLocalPlayer
        {
            get
            {
                if (_avatarState == null)
                    return true;
                return _avatarState.isController;
            }
        }

        public IPlayerCharacter PlayerCharacter
        {
            get
            {
                return _avatarState == null ? null : _avatarState.player.character;
            }
        }

        public AvatarState AvatarState
        {
            get { return _avatarState; }
            set { _avatarState = value; }
        }

        public AvatarWeapon Weapon
        {
            get { return _weapon; }
            set { _weapon = value; }
        }

        public AvatarGeometry Geometry
        {
            get { return _geometry; }
            set { _geometry = value; }
        }

        public AvatarHud Hud
        {
            get { return _hud; }
        }

        public AvatarSounds Sounds
        {
            get { return _sounds; }
        }

        Transform _behavioursParent;
        /// <summary>
        /// The child named Behaviours is created on first access and reused afterwards; ItemsParent
        /// does the same for Items.
        /// </summary>
        protected Transform BehavioursParent
        {
            get
            {
                if (_behavioursParent == null)
                {
                    _behavioursParent = transform.CreateChild("Behaviours");
                }

                return _behavioursParent;
            }
        }

        Transform _itemsParent;
        protected Transform ItemsParent
        {
            get
            {
                if (_itemsParent == null)
                {
                    _itemsParent = transform.CreateChild("Items");
                }

                return _itemsParent;
            }
        }

        protected virtual void Awake()
        {
            avatarInstance = this;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// The setup callback is invoked and then cleared. Listeners registered before loading
        /// therefore fire once, and later loads do not fire them again.
        /// </summary>
        public virtual void LoadAvatar(params object[] data)
        {
            if (OnSetupReady != null)
                OnSetupReady();

            OnSetupReady = null;

            GameManagers.Match.Timer.OnSecondsTickCountdown += OnTimerTick;
        }

        protected virtual void OnTimerTick(float time)
        {
        }

        public virtual void UnloadAvatar()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= OnTimerTick;
            }

            // Behaviours are terminated before items. An exception from any Terminate is logged,
            // and the geometry, sounds and HUD below are still destroyed.
            try
            {
                foreach (AvatarBehaviour behaviour in _behaviours)
                {
                    behaviour.Terminate();
                }
                _behaviours.Clear();

                foreach (var item in _items)
                {
                    item.Value.Terminate();
                }
                _items.Clear();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }

            if (_geometry)
                Destroy(_geometry.gameObject);

            if (_sounds)
                Destroy(_sounds.gameObject);

            if (_hud)
                Destroy(_hud.gameObject);
        }

        public virtual void ControllerEventHandler(int eventId, IEventData data)
        {
        }

        /// <summary>
        /// Nothing happens when no geometry is attached.
        /// </summary>
        public virtual void TriggerAnimationEvent(int eventId, IEventData data = null)
        {
            if (Geometry)
            {
                Geometry.AnimationEventHandler(eventId, data);
            }
        }

        protected virtual void TriggerAvatarEvent(int eventId, IEventData data)
        {
            if (OnTriggerAvatarEvent != null)
                OnTriggerAvatarEvent(eventId, data);
        }

        public virtual bool ProcessAvatarEvent(int eventId, IEventData data)
        {
            return true;
        }

        /// <summary>
        /// Items are notified before behaviours, and the avatarState argument is not passed on.
        /// </summary>
        public virtual void ResourceChangedHandler(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
        {
            foreach (var item in _items)
            {
                item.Value.ResourceChangedHandler(resource, previous, current, max);
            }

            for (int behaviourIt = 0; behaviourIt < _behaviours.Count; ++behaviourIt)
            {
                _behaviours[behaviourIt].ResourceChangedHandler(resource, previous, current, max);
            }
        }

        /// <summary>
        /// AvatarSounds.Setup subscribes to Geometry and Weapon events, so both must be assigned
        /// before this runs. A missing prefab is logged and leaves Sounds unset.
        /// </summary>
        protected void SetupSounds(GameObject soundsPrefab)
        {
            if (soundsPrefab)
            {
                _sounds = Instantiate(soundsPrefab, transform).GetComponent<AvatarSounds>();
                _sounds.transform.Defaults(true, true, true);
                _sounds.Setup(this);
            }
            else
            {
                Debug.LogErrorFormat("Cannot find sounds prefab for {0}", name);
            }
        }

        /// <summary>
        /// A given id is used as is; otherwise the counter's value is taken and the counter is
        /// advanced, so three automatic adds on a fresh avatar get ids 0, 1 and 2. Dictionary.Add
        /// throws on an existing key, so explicit ids must not clash with stored ones. The id is
        /// set before Setup because AvatarItem.Setup registers the item effect under it.
        /// </summary>
        public AvatarItem AddItem(AvatarItem prefab, int id = -1)
        {
            AvatarItem item = AvatarItem.CreateItem(prefab, ItemsParent);

            if (id != -1)
            {
                _items.Add(id, item);
                item.id = id;
                item.Setup(this);
            }
            else
            {
                _items.Add(_itemIdHelper, item);
                item.id = _itemIdHelper;
                item.Setup(this);
                ++_itemIdHelper;
            }
            return item;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void RemoveItem(int id)
        {
            if (_items.ContainsKey(id))
            {
                _items[id].Terminate();
                _items.Remove(id);
            }
        }

        public virtual void TriggerItemEvent(int eventId, int itemId, IEventData data)
        {
            if (OnTriggerItemEvent != null)
                OnTriggerItemEvent(eventId, itemId, data);
        }

        /// <summary>
        /// eventId is read as an AvatarItem.ItemEvent. ItemAdded expects StringEventData naming a
        /// library prefab and creates the item only when the id is new; ItemRemoved terminates the
        /// item. The event is then forwarded to the item if it still exists, so a newly added item
        /// receives its ItemAdded event while a removed one never sees ItemRemoved.
        /// </summary>
        public virtual void ItemEventHandler(int eventId, int itemId, IEventData data)
        {
            switch (((AvatarItem.ItemEvent)eventId))
            {
                case AvatarItem.ItemEvent.ItemAdded:
                    if (!_items.ContainsKey(itemId))
                    {
                        GameObject prefab = GameObjectsLibrary.GetObject(((StringEventData)data).value);
                        AddItem(prefab.GetComponent<AvatarItem>(), itemId);
                    }
                    break;

                case AvatarItem.ItemEvent.ItemRemoved:
                    RemoveItem(itemId);
                    break;
            }

            if (_items.ContainsKey(itemId))
                _items[itemId].OnItemEvent(eventId, data);
        }

        /// <summary>
        /// An unknown item id is logged instead of throwing.
        /// </summary>
        public virtual void ItemEffectEventHandler(int itemId, int effectEvent, IEventData eventData)
        {
            if (_items.ContainsKey(itemId))
                _items[itemId].ItemEffectEventHandler(effectEvent, eventData);
            else
                Debug.LogErrorFormat("Item ID {0} not existent for effect event {1}", itemId, effectEvent);
        }

        protected void StopAllItems()
        {
            foreach (var item in _items)
            {
                item.Value.Stop();
            }
        }

        protected void AddBehaviour(AvatarBehaviour prefab)
        {
            AvatarBehaviour behaviour = AvatarBehaviour.CreateBehaviour(prefab, BehavioursParent);
            behaviour.Setup(this);
            _behaviours.Add(behaviour);
        }

        /// <summary>
        /// Only behaviours that report IsPlaying are stopped.
        /// </summary>
        protected void StopAllBehaviours()
        {
            foreach (AvatarBehaviour behaviour in _behaviours)
            {
                if (behaviour.IsPlaying)
                    behaviour.Stop();
            }
        }

        protected void ConfigureBehaviours(PlayerParameters parameters)
        {
            foreach (AvatarBehaviour behaviour in _behaviours)
            {
                behaviour.Configure(parameters);
            }
        }

        /// <summary>
        /// Returns the first behaviour in insertion order whose type equals behaviourType or
        /// derives from it, or null when none matches.
        /// </summary>
        public AvatarBehaviour GetBehaviour(Type behaviourType)
        {
            foreach (AvatarBehaviour behaviour in _behaviours)
            {
                if (behaviour.GetType() == behaviourType || behaviour.GetType().IsSubclassOf(behaviourType))
                    return behaviour;
            }
            return null;
        }

        public T GetBehaviour<T>() where T : AvatarBehaviour
        {
            return GetBehaviour(typeof(T)) as T;
        }

        /// <summary>
        /// Any playing behaviour can veto the event, but only on the local player; remote avatars
        /// skip this check. When the event passes and overrideBehaviours is true, every
        /// still-playing behaviour is told it is overridden. For example, one playing behaviour
        /// whose CanBeOverridenBy returns false makes a local call return false before any Override
        /// runs.
        /// </summary>
        protected bool CheckBehaviourSanity(int eventId, bool overrideBehaviours = false)
        {
            if (IsLocalPlayer)
            {
                for (int behaviourIt = 0, behavioursCount = _behaviours.Count; behaviourIt < behavioursCount; ++behaviourIt)
                {
                    AvatarBehaviour behaviour = _behaviours[behaviourIt];
                    if (behaviour.IsPlaying)
                    {
                        if (!behaviour.CanBeOverridenBy(eventId))
                        {
                            // Cancelling current action
                            return false;
                        }
                    }
                }
            }

            if (overrideBehaviours)
            {
                for (int behaviourIt = 0, behavioursCount = _behaviours.Count; behaviourIt < behavioursCount; ++behaviourIt)
                {
                    AvatarBehaviour behaviour = _behaviours[behaviourIt];
                    if (behaviour.IsPlaying)
                    {
                        behaviour.Override(eventId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This runs the same veto check without overriding. A call with only an event id binds to
        /// this overload rather than the protected one, because C# prefers candidates that need no
        /// default arguments.
        /// </summary>
        public bool CheckBehaviourSanity(int eventId)
        {
            if (IsLocalPlayer)
            {
                for (int behaviourIt = 0, behavioursCount = _behaviours.Count; behaviourIt < behavioursCount; ++behaviourIt)
                {
                    AvatarBehaviour behaviour = _behaviours[behaviourIt];
                    if (behaviour.IsPlaying)
                    {
                        if (!behaviour.CanBeOverridenBy(eventId))
                        {
                            // Cancelling current action
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Base avatars do not support geometry changes and report false.
        /// </summary>
        public virtual bool ChangeGeometry(GameObject geometryPrefab, bool silent)
        {
            return false;
        }

        /// <summary>
        /// Returns null after logging when the configuration or its prefab is missing. The instance
        /// is parented under the player transform but not loaded; calling LoadAvatar is left to the
        /// caller.
        /// </summary>
        public static Avatar CreateAndAttachAvatar(AvatarConfiguration config, Transform player, bool isLocal)
        {
            if (config == null)
            {
                Debug.LogErrorFormat("Player type {0} has no AvatarConfiguration present!", config);
                return null;
            }

            if (config.avatarPrefab == null)
            {
                Debug.LogErrorFormat("Player type {0} doesn't have an avatar prefab name impleneted!", config.avatarType);
                return null;
            }

            GameObject avatarGo = Instantiate(config.avatarPrefab);
            Avatar avatar = avatarGo.GetComponent<Avatar>();
            avatar.transform.parent = player.transform;
            avatar.transform.Defaults(true, true, true);
            return avatar;
        }
    }
}
