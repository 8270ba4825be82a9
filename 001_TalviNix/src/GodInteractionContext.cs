/*
 * Holds the settings for a god interaction and gathers the items its dispatcher produces.
 * DispatchItems subscribes to the dispatcher's dispatched and found events, runs the dispatcher,
 * then unsubscribes, so it collects only items reported during Run. Exit is allowed only when no
 * end-interaction initiator is set; otherwise EndGodInteraction runs that initiator.
 */
namespace TalviNix
{
    using System.Collections.Generic;
    using UnityEngine;
    using Inventory;
    using Progression;
    using Gameplay;

    public class GodInteractionContext : MonoBehaviour
    {
        public ItemProvider godId;

        public PlayerParameters triggerPlayer;

        public bool exclusiveAccess;

        public int forceLevel;

        public ItemDispatcher dispatcher;

        public ActionInitiator endInteractionInitiator;

        /// <summary>
        /// This list stays null until the first dispatch, and once it is set the base DispatchItems
        /// treats the dispatch as done.
        /// </summary>
        protected List<DispatchItem> _dispatchedItems;

        public virtual List<DispatchItem> DispatchItems()
        {
            if (dispatcher == null)
                return null;

            // A second call returns null instead of the earlier list, so callers must keep the
            // first result.
            if (_dispatchedItems != null)
                return null;

            _dispatchedItems = new List<DispatchItem>();

            dispatcher.OnItemDispatched += _OnAddItem;
            dispatcher.OnItemFound += _OnAddItem;

            dispatcher.Run();

            dispatcher.OnItemDispatched -= _OnAddItem;
            dispatcher.OnItemFound -= _OnAddItem;

            return _dispatchedItems;
        }

        public bool CanExit()
        {
            return (endInteractionInitiator == null);
        }

        public void EndGodInteraction()
        {
            if (endInteractionInitiator != null)
            {
                endInteractionInitiator.Run();
            }
        }

        protected void _OnAddItem(DispatchItem item)
        {
            if (_dispatchedItems != null)
            {
                _dispatchedItems.Add(item);
            }
        }
    }
}
