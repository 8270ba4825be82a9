/*
 * Asset for a fragment of another item; it creates ItemFragment items and can be acquired only
 * while its parent item, when one is set, can be.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "FragmentItemInfo", menuName = "TalviNix/Inventory/FragmentItemInfo")]
    public class FragmentItemInfo : ItemInfo
    {
		public ItemInfo parentItem;

		public bool canBeAquired = true;

        public override Item CreateItem()
        {
            return new ItemFragment() { info = this };
        }

        public override bool CanBeAcquired(IItemContainer container)
        {
            // A null parent skips this check, leaving only the base rule and the flag.
            if(parentItem != null && !parentItem.CanBeAcquired(container))
                return false;

            return (base.CanBeAcquired(container) && canBeAquired);
        }
    }
}
