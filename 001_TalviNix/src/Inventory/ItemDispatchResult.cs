/*
 * Serializable records for dispatched items and for quantity changes to an item given by id.
 */
namespace TalviNix.Inventory
{
    
    [System.Serializable]
    public class DispatchItem 
    {
        public enum Sources
        {
            Any,
            Tournament,
            Gift,
            Compact_Tournament,
            Compact_Gift,
        }

        public ItemInfo info;
        public int quantity;

        /// <summary>
        /// As an auto-property it is not stored by Unity's serializer, unlike info and quantity.
        /// </summary>
        public Sources Source { get; set; }//! To identify in what table the item was generated

    } //! DispatchItem

    [System.Serializable]
    public class ItemModifyAttempt
    {
        public int itemId;
        public int quantity;
    }
}
