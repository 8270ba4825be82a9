/*
 * A pack definition asset that lists item stacks and creates ItemPack instances bound to itself.
 */
namespace TalviNix.Inventory
{
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "ItemPackInfo", menuName = "TalviNix/Inventory/ItemPackInfo")]
    public class ItemPackInfo : ItemInfo
    {
        public ItemStack[] items;

        public override Item CreateItem()
        {
            return new ItemPack { info = this };
        }
    }
}
