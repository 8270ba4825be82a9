namespace TalviNix.Inventory
{
    using System.Collections.Generic;

    using System;

    using UnityEngine;

    // this class receives an items table, and generate items depending on the rolled probability
    public class ItemDispatcher : MonoBehaviour
    {
        public ItemDispatchTable table;

        /// <summary>
        /// A silent dispatch is not recorded by ItemDispatchListener.
        /// </summary>
        public bool silentDispatch; //! it means that the item is dispatched into the user inventory silently
        // When an item is dispatched onto the user's inventory and its data sent to the server,
        // an event is generated, that might trigger UI or other FX, if dispatch is silent, no event will be sent

        private List<DynamicItemTableContainer> _tableContainers = new List<DynamicItemTableContainer>();

        public Action OnStartDispatch;
        public Action OnEndDispatch;


        public Action<DispatchItem> OnItemDispatched;
        public Action<DispatchItem> OnItemFound;


        protected virtual void Awake()
        {
            // Components are collected once in Awake; ones added later are ignored.
            _tableContainers.AddRange(GetComponents<DynamicItemTableContainer>());
        }

        public virtual void Run(IItemContainer container = null)
        {
            if (OnStartDispatch != null) OnStartDispatch.Invoke();

            // The main table runs first, then each extra table in component order.
            _DispatchItems(this.table, container);

            // find inner containers (they are meant to trigger the logic to determine what items to dispatch)
            for (int i = 0; i < _tableContainers.Count; i++)
            {
                var t = _tableContainers[i].GetTable();
                if (t)
                {
                    _DispatchItems(t, container);
                }
            }

            if (OnEndDispatch != null) OnEndDispatch.Invoke();
        } //! Run

        /// <summary>
        /// Runs only the given table and skips the extra tables.
        /// </summary>
        public virtual void Run(ItemDispatchTable itemTable, IItemContainer container = null)
        {
            if (OnStartDispatch != null) OnStartDispatch.Invoke();

            _DispatchItems(itemTable, container);

            if (OnEndDispatch != null) OnEndDispatch.Invoke();
        } //! Run

        public void Run()
        {
            Run(null);
        }
        
        protected virtual void _DispatchItems(ItemDispatchTable table, IItemContainer container)
        {
            // A null table means nothing to dispatch, but the start and end events still fire.
            if (table == null) return;

            if (container == null)
            {
                // Without a container, items go to the user's inventory.
                container = GameManagers.Inventory.GetUserItems();
            }

            // generate what to dispatch
            List<DispatchItem> itemsToDispatch = table.Generate(container, OnItemFound); // client side use only

            // dispatch them onto the user's inventory
            for (int i = 0; i < itemsToDispatch.Count; i++)
            {
                DispatchItem itemToDispatch = itemsToDispatch[i];
                var dispatchedCount = container.AddItems(itemToDispatch.info, itemToDispatch.quantity); // client side use, gets sent to the server
                // Items the container refused (0 added) do not raise OnItemDispatched.
                if (dispatchedCount != 0 && OnItemDispatched != null)
                {
                    OnItemDispatched(itemToDispatch);
                }
            }
        } //! _DispatchItems
    } //! ItemDispatcher
}
