namespace TalviNix.Inventory
{
    using UnityEngine;
    [CreateAssetMenu(fileName = "RandomItemLoot", menuName = "TalviNix/Inventory/RandomItemLoot")]
    public class RandomItemInfo : ItemInfo
    {
        public ItemDispatchTable itemDispatchTable;

        /// <summary>
        /// Random loot can never be acquired itself; only the item it resolves to can.
        /// </summary>
        public override bool CanBeAcquired(IItemContainer container)
        {
            return false;
        }

        /// <summary>
        /// Rolls the table with no container and takes the first result; an empty or null result
        /// throws here.
        /// </summary>
        public override Item CreateItem()
        {
            // it is not meant to create itself but a particular item
            return itemDispatchTable.Generate(null, null)[0].info.CreateItem();
        }

    }
}
