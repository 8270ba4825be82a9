/*
 * Declares add and remove operations for quantities of a given ItemInfo.
 */
namespace TalviNix.Inventory
{

    public class InventoryTransactionBuffer 
    {
        public void AddItem(ItemInfo info, int quantity)
        {

        }

        public void RemoveItem(ItemInfo info, int quantity)
        {

        }


    }

}
