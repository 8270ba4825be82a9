/*
 * Collects the items reported by one dispatcher into a batch list and merges entries that share
 * the same info. Attach clears the batch and subscribes to the dispatcher's event unless the
 * dispatcher is silent. Detach undoes the subscription, and GetItems returns the live list rather
 * than a copy.
 */
namespace TalviNix.Inventory
{
    using System.Collections.Generic;
    using TalviNix.Utils;
    using UnityEngine;
    
    // it is meant to work with ItemDispatchers, it will listen to those and keep track of all the items dispatched
    // usually used for on-game dispatchers
    public class ItemDispatchListener : MonoBehaviour
    {
        private ItemDispatcher _dispatcher;

        /// <summary>
        /// Created in Awake, so Attach, Clear and the add methods need Awake to have run first.
        /// </summary>
        private List<DispatchItem> _itemsBatch;
         
        private void Awake()
        {
            _itemsBatch = new List<DispatchItem>();
        }

        public void Attach(ItemDispatcher dispatcher)
        {
            _itemsBatch.Clear();

            _dispatcher = dispatcher;
            if (_dispatcher != null && !_dispatcher.silentDispatch)
            {
                _dispatcher.OnItemDispatched += _OnItemDispatched;
            }
        }

        public void Detach()
        {
            if (_dispatcher != null && !_dispatcher.silentDispatch)
            {
                _dispatcher.OnItemDispatched -= _OnItemDispatched;
            }
        }

        public void Clear()
        {
             _itemsBatch.Clear();
        }

        public List<DispatchItem> GetItems()
        {
            return _itemsBatch;
        }

        /// <summary>
        /// Merges by info even for unique items, unlike the event handler.
        /// </summary>
        public void AddDispatchedItem(DispatchItem dispatchItem)
        {
            DispatchItem item = _itemsBatch.Find((i) =>
            {
                return i.info == dispatchItem.info;
            });
            if (item != null)
            {
                item.quantity += dispatchItem.quantity;
                return;
            }

            _itemsBatch.Add(dispatchItem);
        } //! AddDispatchedItem

        private void _OnItemDispatched(DispatchItem item)
        {
            // Unique items are never merged, so two unique dispatches give two entries, while two
            // non-unique dispatches of quantities 2 and 3 give one entry of 5.
            if (!item.info.unique)
            {
                DispatchItem existingItem = _itemsBatch.Find((i)=>
                {
                   return i.info == item.info;
                });

                if (existingItem != null)
                {
                    // Increases the stored object in place; the incoming DispatchItem is not kept.
                    existingItem.quantity += item.quantity;
                    return;
                }
            }

            _itemsBatch.Add(item);
        }

    } //! ItemDispatchListener
} 
