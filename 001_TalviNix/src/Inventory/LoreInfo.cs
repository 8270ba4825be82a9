/*
 * A lore definition asset that creates ItemLore instances bound to itself.
 */
namespace TalviNix.Inventory
{
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "LoreInfo", menuName = "TalviNix/Inventory/LoreInfo")]
    public class LoreInfo : ItemInfo
    {
        public override Item CreateItem()
        {
            return new ItemLore { info = this };
        }
    }
}
