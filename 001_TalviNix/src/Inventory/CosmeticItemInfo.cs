/*
 * Asset for a cosmetic item identified by an element id; it creates ItemCosmetic items and
 * combines the base acquisition rule with an inspector flag.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "CosmeticItemInfo", menuName = "TalviNix/Inventory/CosmeticItemInfo")]
    public class CosmeticItemInfo : ItemInfo
    {
		public int elementId;

		public bool canBeAcquired = true;

        public override Item CreateItem()
        {
            return new ItemCosmetic() { info = this };
        }
        
        public override bool CanBeAcquired(IItemContainer container)
        {
            return (base.CanBeAcquired(container) && canBeAcquired);
        }
    }
}
