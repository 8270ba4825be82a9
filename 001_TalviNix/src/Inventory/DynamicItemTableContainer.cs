namespace TalviNix.Inventory
{
    using UnityEngine;
    
    // Extension of a ItemDispatchTable that can be added to an entity with an ItemDispatcher, helps defining criteria
    // on when to dispatch something
    public class DynamicItemTableContainer : MonoBehaviour
    {
        public ItemDispatchTable table;

        public virtual ItemDispatchTable GetTable()
        {
            // A disabled component contributes no table.
            return enabled ? table : null;
        }

        private void OnEnable()
        {
        }
    }
}
