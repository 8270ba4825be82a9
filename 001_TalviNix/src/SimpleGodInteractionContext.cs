/*
 * Dispatches a god's entry items, found in the god favor config for godId, and returns the items
 * the dispatcher reports.
 */
namespace TalviNix
{
    using System.Collections.Generic;
    using UnityEngine;
    using Inventory;
    using Progression;

    public class SimpleGodInteractionContext : GodInteractionContext
    {
        public override List<DispatchItem> DispatchItems()
        {
            // Unlike the base version, each call starts a fresh list and can repeat the dispatch,
            // and only dispatched items are collected, not found ones.
            _dispatchedItems = new List<DispatchItem>();

            var godInfo = GameManagers.Progression.Gods.GetGodFavorConfig(godId);

            if (godInfo != null && dispatcher != null)
            {
                dispatcher.OnItemDispatched += _OnAddItem;
                dispatcher.Run(godInfo.entryItems);
                dispatcher.OnItemDispatched -= _OnAddItem;
            }


            return _dispatchedItems;
        }
    }
}
