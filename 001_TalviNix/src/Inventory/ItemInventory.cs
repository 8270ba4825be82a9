/*
 * Keeps the player's items for the whole session: Awake registers this object in GameManagers,
 * keeps it across scene loads, builds one persistent ItemContainer and initializes the item
 * database, and Start waits for the dev console and platform storage before loading. ItemContainer
 * indexes items by info, by category and by runtime item type, fires per-info-type and global
 * add/remove callbacks, and asks for a save after each change when persistent. Console commands
 * give, clear and list items, and Serialize/Deserialize pass the user container's BSON to and from
 * storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.DevCon;
using TalviNix.Serialization;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix.Inventory
{
    /// <summary>
    /// Put this in a persistent scene (esentially a GameManager props)
    /// </summary>
    public class ItemInventory : MonoBehaviour, IBSONSerializable
    {
        private ItemInfoDatabase _infoDatabase = null;

        private ItemPreviewFactory _previewFactory = null;

        private ItemContainer _userItems;

        public ItemInfoDatabase Database
        {
            get { return _infoDatabase; }
        }

        public ItemPreviewFactory Preview
        {
            get { return _previewFactory; }
        }

        public IItemContainer GetUserItems()
        {
            return _userItems;
        }

        /// <summary>
        /// Every overload returns the same single container; the player or user argument is not
        /// consulted.
        /// </summary>
        public IItemContainer GetUserItems(IGameRoomPlayer associatedPlayer)
        {
            return _userItems;
        }

        public IItemContainer GetUserItems(PlatformUsers.User user)
        {
            return _userItems;
        }

        /// <summary>
        /// Runs before Start, so GameManagers.Inventory, Database and the user container exist
        /// before loading begins and before other objects' Start methods read them.
        /// </summary>
        private void Awake()
        {
            GameManagers.Inventory = this;

            DontDestroyOnLoad(gameObject);

            // The user container is persistent, so every add or remove through it requests a Save
            // and reports analytics where the add path does so.
            _userItems = CreateContainer(gameObject, true) as ItemContainer; 

            _infoDatabase = GetComponent<ItemInfoDatabase>();
            _previewFactory = GetComponent<ItemPreviewFactory>();

            _infoDatabase.Initialize();
        }

        private void Start()
        {
            // Both coroutines poll each frame, one until the console exists and one until storage
            // reports ready, so loading never happens synchronously inside Start.
            StartCoroutine(_ConsoleRoutine());

            StartCoroutine(_Load());
        }

        [ConsoleCmd]
        public static void GiveItem(string name, int quantity)
        {
            if (GameManagers.Inventory == null)
                return;

            // Console names omit the prefix: GiveItem Gold 3 looks up Item_Gold.
            name = "Item_" + name;

            ItemInfo itemInfo = GameManagers.Inventory.Database.GetItemInfo(name);

            if (itemInfo)
            {
                // The logged count is what AddItems returns, so a unique item that is already
                // owned adds and logs nothing.
                int count = GameManagers.Inventory.GetUserItems().AddItems(itemInfo, quantity);

                if (count != 0)
                    Debug.LogFormat("Added item: {0} (quantity: {1})", name, count);
            }
        }

        [ConsoleCmd]
        public static void GiveItemId(int id, int quantity)
        {
            if (GameManagers.Inventory == null)
                return;

            ItemInfo itemInfo = GameManagers.Inventory.Database.GetItemInfo(id);

            if (itemInfo)
            {
                int count = GameManagers.Inventory.GetUserItems().AddItems(itemInfo, quantity);

                if (count != 0)
                    Debug.LogFormat("Added item: {0} (quantity: {1})", itemInfo.name, count);
            }
        }

        [ConsoleCmd]
        public static void InventoryClear()
        {
            if (GameManagers.Inventory == null)
                return;

            // Reset replaces every index and notifier, so all items and every callback registered
            // before the clear, including blueprint part subscriptions, are dropped.
            GameManagers.Inventory._userItems.Reset();

            // Seeding follows the reset so the dispatchers add into an empty container, and the
            // result is then saved.
            GameManagers.Inventory.Seed();

            GameManagers.Inventory.Save();
        }

        [ConsoleCmd]
        public static void InventoryList()
        {
            if (GameManagers.Inventory == null)
                return;

            GameManagers.Inventory._userItems.List();
        }

        public void Save()
        {
            PlatformManager.Instance.Storage.SaveInventory();
        }

        /// <summary>
        /// Runs the dispatchers found under the transforms named Blueprints and IntroSkip, in that
        /// order; a missing transform or one without an ItemDispatcher is skipped.
        /// </summary>
        public void Seed()
        {
            TransformsCollection dispatchersCollection = GetComponent<TransformsCollection>();

            ItemDispatcher dispatcher;

            if (GetDispatcher("Blueprints", out dispatcher))
                dispatcher.Run();
            
            if (GetDispatcher("IntroSkip", out dispatcher))
                dispatcher.Run();
            
            bool GetDispatcher(string name, out ItemDispatcher dispatcher)
            {
                dispatcher = null;

                Transform dispatcherTransform = dispatchersCollection.GetTransform(name);

                if (dispatcherTransform != null)
                {
                    dispatcher = dispatcherTransform.GetComponent<ItemDispatcher>();

                    return dispatcher != null;
                }

                return false;
            }
        }

        /// <summary>
        /// A pair of delegates called with the item and the quantity involved; one instance serves
        /// all callbacks for an info type, and another for the whole container.
        /// </summary>
        public class ItemNotifier
        {
            public Action<Item, int> OnItemAdded;

            public Action<Item, int> OnItemRemoved;
        }

        #region Item Container class

        /// <summary>
        /// Holds items in three indexes that must stay in step: _items by info, _itemCategories by
        /// the info's category and _typeItems by the item's runtime type. Apart from Reset, only
        /// _AddItem and the full-removal branch of RemoveItems change these indexes.
        /// </summary>
        protected class ItemContainer : IItemContainer
        {
            /// <summary>
            /// Key of the item array in the serialized object; Serialize and Deserialize must use
            /// the same key.
            /// </summary>
            private const string c_InventoryItems = "is";

            private Dictionary<ItemInfo, Item> _items;

            private Dictionary<ItemCategoryInfo, List<Item>> _itemCategories;

            private Dictionary<Type, List<Item>> _typeItems;

            /// <summary>
            /// Keyed by the exact ItemInfo subclass, and lookups use itemInfo.GetType(), so
            /// callbacks registered for a base info type do not fire for items whose info is a
            /// subclass.
            /// </summary>
            private Dictionary<Type, ItemInventory.ItemNotifier> _itemNotifiers;

            private ItemNotifier _globalNotifier;

            private ItemInventory _inventory;

            private GameObject _owner;

            private bool _persistent;

            public ItemContainer(ItemInventory inventory, GameObject owner, bool persistent)
            {
                _owner = owner;

                _inventory = inventory;

                _persistent = persistent;
                
                // Reset builds the empty indexes and notifiers, so the constructor ends with a
                // usable, empty container.
                Reset();
            }

            /// <summary>
            /// Discards all items and every registered callback by building new collections; it
            /// does not request a save.
            /// </summary>
            public void Reset()
            {
                _items = new Dictionary<ItemInfo, Item>();

                _itemCategories = new Dictionary<ItemCategoryInfo, List<Item>>();

                _typeItems = new Dictionary<Type, List<Item>>();

                _itemNotifiers = new Dictionary<Type, ItemNotifier>();

                _globalNotifier = new ItemNotifier();
            }
            
            public void List()
            {
                foreach (var kv in _items)
                    Debug.LogFormat("{0} (q: {1})", kv.Key.ToString(), kv.Value.count);
            }
            
            /// <summary>
            /// Each item serializes itself; the container only gathers the results into one array
            /// under c_InventoryItems.
            /// </summary>
            public BSONObject Serialize()
            {
                BSONObject bsonObject = new BSONObject();

                BSONArray bsonItemsArray = new BSONArray();

                foreach (var kv in _items)
                    bsonItemsArray.Add(kv.Value.Serialize());

                bsonObject[c_InventoryItems] = bsonItemsArray;

                return bsonObject;
            }

            /// <summary>
            /// Entries that are not objects, or that Item.DeserializeFactory cannot rebuild, are
            /// skipped without error, and no Save is requested while loading.
            /// </summary>
            public void Deserialize(BSONObject bsonObject)
            {
                BSONValue value;

                if (bsonObject.TryGetValue(c_InventoryItems, out value))
                {
                    BSONArray itemsBSONValue = value as BSONArray;

                    if (itemsBSONValue != null)
                    {
                        for (int i = 0; i < itemsBSONValue.Count; i++)
                        {
                            BSONObject itemBSONValue = itemsBSONValue[i] as BSONObject;

                            if (itemBSONValue != null)
                            {
                                Item item = Item.DeserializeFactory(itemBSONValue);

                                if (item != null)
                                {
                                    // Each rebuilt item is indexed with a count of 1 and isNew
                                    // false, firing add callbacks, and only afterwards reads its
                                    // own saved fields through item.Deserialize.
                                    _AddItem(item, 1, false);

                                    item.Deserialize(itemBSONValue);
                                }
                            }
                        }
                    }
                }
            }

            public bool IsPersistent()
            {
                return _persistent;
            }

            public GameObject GetOwner()
            {
                return _owner;
            }

            /// <summary>
            /// Returns null for a null info or for an info that is not held.
            /// </summary>
            public Item GetItem(ItemInfo itemInfo)
            {
                if (itemInfo == null)
                    return null;
                
                Item item;
                
                _items.TryGetValue(itemInfo, out item);

                return item;
            }

            /// <summary>
            /// Also returns null when the held item is not a T.
            /// </summary>
            public T GetItem<T>(ItemInfo itemInfo)
                where T : Item
            {
                if (itemInfo == null)
                    return null;

                Item item;

                _items.TryGetValue(itemInfo, out item);

                if (item != null)
                    return item as T;

                return null;
            }

            /// <summary>
            /// Returns a copy, so callers may change the list without touching the index; an
            /// unknown category gives an empty list.
            /// </summary>
            public List<Item> GetCategoryItems(ItemCategoryInfo categoryInfo)
            {
                List<Item> items;

                _itemCategories.TryGetValue(categoryInfo, out items);

                if (items != null)
                    return new List<Item>(items);

                return new List<Item>();
            }

            /// <summary>
            /// Matches the exact runtime type only: GetItems&lt;Blueprint&gt;() leaves out
            /// BlueprintItemCosmetic and BlueprintVarCost items, which are indexed under their own
            /// types.
            /// </summary>
            public List<T> GetItems<T>()
                where T : Item
            {
                List<T> items = new List<T>();

                List<Item> typeItems = null;

                _typeItems.TryGetValue(typeof(T), out typeItems);

                if (typeItems != null)
                {
                    for (int i = 0; i < typeItems.Count; i++)
                        items.Add(typeItems[i] as T);
                }

                return items;
            }

            /// <summary>
            /// Global callbacks fire for every add or removal, after the callbacks registered for
            /// the item's info type.
            /// </summary>
            public void AddItemCallbacks(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
            {
                if (itemAddedCallback != null)
                    _globalNotifier.OnItemAdded += itemAddedCallback;

                if (itemRemovedCallback != null)
                    _globalNotifier.OnItemRemoved += itemRemovedCallback;
            }

            public void RemoveItemCallbacks(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
            {
                if (itemAddedCallback != null)
                    _globalNotifier.OnItemAdded -= itemAddedCallback;

                if (itemRemovedCallback != null)
                    _globalNotifier.OnItemRemoved -= itemRemovedCallback;
            }

            /// <summary>
            /// Null callbacks are ignored, so one side can be registered alone; the notifier for T
            /// is created on first use.
            /// </summary>
            public void AddItemCallbacks<T>(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
                where T : ItemInfo
            {
                ItemNotifier notifier;

                if (!_itemNotifiers.TryGetValue(typeof(T), out notifier))
                {
                    notifier = new ItemNotifier();

                    _itemNotifiers[typeof(T)] = notifier;
                }

                if (itemAddedCallback != null)
                    notifier.OnItemAdded += itemAddedCallback;

                if (itemRemovedCallback != null)
                    notifier.OnItemRemoved += itemRemovedCallback;
            }

            public void RemoveItemCallbacks<T>(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
                where T : ItemInfo
            {
                ItemNotifier notifier;

                if (!_itemNotifiers.TryGetValue(typeof(T), out notifier))
                    return;

                if (itemAddedCallback != null)
                    notifier.OnItemAdded -= itemAddedCallback;

                if (itemRemovedCallback != null)
                    notifier.OnItemRemoved -= itemRemovedCallback;
            }

            /// <summary>
            /// Types that are not ItemInfo subclasses are ignored without error, and
            /// Type.IsSubclassOf is false for ItemInfo itself, so this overload cannot register for
            /// the base type.
            /// </summary>
            public void AddItemCallbacks(Type infoType, Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
            {
                if (!infoType.IsSubclassOf(typeof(ItemInfo)))
                    return;

                ItemNotifier notifier;

                if (!_itemNotifiers.TryGetValue(infoType, out notifier))
                {
                    notifier = new ItemNotifier();

                    _itemNotifiers[infoType] = notifier;
                }

                if (itemAddedCallback != null)
                    notifier.OnItemAdded += itemAddedCallback;

                if (itemRemovedCallback != null)
                    notifier.OnItemRemoved += itemRemovedCallback;
            }

            public void RemoveItemCallbacks(Type infoType, Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback)
            {
                if (!infoType.IsSubclassOf(typeof(ItemInfo)))
                    return;

                ItemNotifier notifier;

                if (!_itemNotifiers.TryGetValue(infoType, out notifier))
                    return;

                if (itemAddedCallback != null)
                    notifier.OnItemAdded -= itemAddedCallback;

                if (itemRemovedCallback != null)
                    notifier.OnItemRemoved -= itemRemovedCallback;
            }

            /// <summary>
            /// A unique info that is already held returns 0 and changes nothing, and a new unique
            /// item is added with a count of 1 whatever quantity was asked. A non-unique info
            /// already held only has its count raised; otherwise a new item is created and indexed.
            /// The return value is the quantity reported as added.
            /// </summary>
            public int AddItems(ItemInfo itemInfo, int quantity = 1)
            {
                Item item;

                int count = quantity;

                if (itemInfo.unique)
                {
                    if (_items.ContainsKey(itemInfo))
                        return 0;

                    count = 1;
                }
                else if (_items.TryGetValue(itemInfo, out item))
                {
                    // On this path a Save is requested before the callbacks run, and analytics is
                    // sent only for persistent containers.
                    item.Add(quantity, false);

                    if (_persistent)
                        _inventory.Save();

                    ItemNotifier notifier;

                    if (_itemNotifiers.TryGetValue(itemInfo.GetType(), out notifier))
                    {
                        if (notifier.OnItemAdded != null)
                            notifier.OnItemAdded(item, quantity);
                    }

                    if (_globalNotifier.OnItemAdded != null)
                        _globalNotifier.OnItemAdded(item, quantity);
                    
                    if (_persistent)
                        GameManagers.Analytics.SendItemUnlocked(itemInfo, quantity);
                    
                    return quantity;
                }

                // For a new item _AddItem fires the callbacks, so here the save request and
                // analytics come after them.
                item = itemInfo.CreateItem();

                _AddItem(item, count, true);

                if (_persistent)
                {
                    _inventory.Save();
                    GameManagers.Analytics.SendItemUnlocked(itemInfo, quantity);
                }

                return count;
            }

            /// <summary>
            /// Returns 0 and changes nothing when the info is not held, when more than one of a
            /// unique item is asked for, or when a non-unique item holds fewer than quantity.
            /// Otherwise it either lowers the count or drops the entry from every index.
            /// </summary>
            public int RemoveItems(ItemInfo itemInfo, int quantity = 1)
            {
                int count = quantity;

                Item item;

                if (!_items.TryGetValue(itemInfo, out item))
                    return 0;

                ItemNotifier notifier;

                if (itemInfo.unique)
                {
                    if (quantity > 1)
                        return 0;

                    count = 1;
                }
                else
                {
                    if (quantity > item.count)
                        return 0;

                    // If Item.Remove reports a value above zero, only the count changes and the
                    // entry stays indexed; otherwise control falls through to the full removal
                    // below, as it does for unique items.
                    if (item.Remove(quantity) > 0)
                    {
                        if (_persistent)
                            _inventory.Save();

                        if (_itemNotifiers.TryGetValue(itemInfo.GetType(), out notifier))
                        {
                            if (notifier.OnItemRemoved != null)
                                notifier.OnItemRemoved(item, quantity);
                        }

                        if (_globalNotifier.OnItemRemoved != null)
                            _globalNotifier.OnItemRemoved(item, count);

                        return quantity;
                    }
                }

                // The entry is removed from every index.
                _items.Remove(itemInfo);

                List<Item> typeItems;

                // Lists that become empty are removed from both indexes, so keys with no items do
                // not linger.
                if (_typeItems.TryGetValue(item.GetType(), out typeItems))
                {
                    typeItems.Remove(item);

                    if (typeItems.Count == 0)
                        _typeItems.Remove(item.GetType());
                }

                List<Item> categoryItems;

                if (_itemCategories.TryGetValue(itemInfo.category, out categoryItems))
                {
                    categoryItems.Remove(item);

                    if (categoryItems.Count == 0)
                        _itemCategories.Remove(itemInfo.category);
                }

                // Callbacks run after the indexes are updated, so a handler that queries the
                // container no longer finds the item.
                if (_itemNotifiers.TryGetValue(itemInfo.GetType(), out notifier))
                {
                    if (notifier.OnItemRemoved != null)
                        notifier.OnItemRemoved(item, count);
                }

                if (_globalNotifier.OnItemRemoved != null)
                    _globalNotifier.OnItemRemoved(item, count);

                if (_persistent)
                    _inventory.Save();

                return count;
            }

            /// <summary>
            /// Sets item.container before item.Add, so Add overrides such as Blueprint's can reach
            /// the container. The _items entry for the info is overwritten if one exists; AddItems
            /// reaches this method only when the info is not held yet.
            /// </summary>
            private Item _AddItem(Item item, int quantity, bool isNew)
            {
                _items[item.info] = item;

                item.container = this;
                
                List<Item> categoryItems;

                if (!_itemCategories.TryGetValue(item.info.category, out categoryItems))
                {
                    categoryItems = new List<Item>();

                    _itemCategories[item.info.category] = categoryItems;
                }

                categoryItems.Add(item);

                List<Item> typeItems;

                if (!_typeItems.TryGetValue(item.GetType(), out typeItems))
                {
                    typeItems = new List<Item>();

                    _typeItems[item.GetType()] = typeItems;
                }

                typeItems.Add(item);

                item.Add(quantity, isNew);

                ItemNotifier notifier;
                
                if (_itemNotifiers.TryGetValue(item.info.GetType(), out notifier) && notifier.OnItemAdded != null)
                    notifier.OnItemAdded(item, quantity);

                if (_globalNotifier.OnItemAdded != null)
                    _globalNotifier.OnItemAdded(item, quantity);

                return item;
            }
            
            /// <summary>
            /// Copies without removing anything here: quanity -1 copies the whole count, and
            /// otherwise the smaller of the two is used, so asking for 8 of 5 copies 5. The return
            /// value is the amount asked of the other container, not what its AddItems accepted; an
            /// info that is not held returns 0.
            /// </summary>
            public int CopyItemsToContainer(IItemContainer otherContainer, ItemInfo itemInfo, int quanity = -1)
            {
                int count = 0;

                Item item;

                if (_items.TryGetValue(itemInfo, out item))
                {
                    count = quanity == -1 ? item.count : Math.Min(quanity, item.count);
                    
                    otherContainer.AddItems(itemInfo, count);
                }

                return count;
            }
        }

        #endregion Item Container class

        /// <summary>
        /// Registers this object as a command provider once the console exists, which may happen
        /// after Start.
        /// </summary>
        private IEnumerator _ConsoleRoutine()
        {
            yield return new WaitUntil(() => DevConsole.Instance != null);

            DevConsole.Instance.RegisterProvider(this);
        }

        /// <summary>
        /// Waits until platform storage reports ready before asking it to load the inventory.
        /// </summary>
        private IEnumerator _Load()
        {
            yield return new WaitUntil(() => GameManagers.Platform.Storage.IsReady());

            GameManagers.Platform.Storage.LoadInventory();
        }

        /// <summary>
        /// Extra containers share this inventory's Save, which they request only when created as
        /// persistent.
        /// </summary>
        public IItemContainer CreateContainer(GameObject owner, bool persistent)
        {
            return new ItemContainer(this, owner, persistent);
        }

        #region IBSONSerializable interface

        /// <summary>
        /// Both directions use only the user container; containers made through CreateContainer are
        /// not included.
        /// </summary>
        public void Deserialize(BSONObject bsonObject)
        {
            _userItems.Deserialize(bsonObject);
        }

        public BSONObject Serialize()
        {
            return _userItems.Serialize();
        }

        public void Serialize(BSONObject bsonObject)
        {
        }

        #endregion
    
    }
}
