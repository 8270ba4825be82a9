using System;
using UnityEngine;

namespace TalviNix.Inventory
{
    [Serializable]
    public class ItemStack
    {
        public ItemInfo item;
        public int quantity;
    }

    /// <summary>
    /// Base item definition; CreateItem returns null here, so each runtime item type needs a
    /// subclass overriding it.
    /// </summary>
    public class ItemInfo : ScriptableObject
    {
        public int id;
        public ItemCategoryInfo category;

        //if an item is not unique we can have multiple copies of it, if it's unique we can only own it once
        public bool unique;

        public string localizedName;
        public string localizedDescription;

        public Sprite icon;
        public Sprite[] graphics;

        public Assets.PackedAsset previewItem;
        public Assets.PackedAsset pickupItem;

        public bool usedByRemoteInventory;

        //main item creation function to determine the runtime ItemType.
        public virtual Item CreateItem()
        {
            return null;
        }

        /// <summary>
        /// A unique item cannot be acquired once the container already holds it; non-unique items
        /// always can.
        /// </summary>
        public virtual bool CanBeAcquired(IItemContainer container)
        {
            //if the item is unique and the container already contains an instance of it
            if (unique && container.GetItem(this) != null)
                return false;

            return true;
        }
    }

}
