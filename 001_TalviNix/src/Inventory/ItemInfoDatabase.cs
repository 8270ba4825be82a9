/*
 * Indexes the ItemInfo assets in itemInfoList by id and by category. Every lookup except the
 * asset-name search reads those maps, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{ 

    public class ItemInfoDatabase : MonoBehaviour
    {
        public ItemInfo[] itemInfoList;
        public void Initialize()
        {
            _categoryMap = new Dictionary<ItemCategoryInfo, List<ItemInfo>>();
            _itemsMap = new Dictionary<int, ItemInfo>();
            for (int i = 0; i < itemInfoList.Length; i++)
            {
                ItemInfo info = itemInfoList[i];
                // With duplicate ids the later entry wins here, though both still land in their
                // category lists.
                _itemsMap[info.id] = info;

                List<ItemInfo> found;
                // A Dictionary rejects a null key, so every listed item needs a category.
                if (!_categoryMap.TryGetValue(info.category, out found))
                {
                    found = new List<ItemInfo>();
                    _categoryMap[info.category] = found;
                }

                found.Add(info);
            }

        }

        private Dictionary<ItemCategoryInfo, List<ItemInfo>> _categoryMap;
        private Dictionary<int, ItemInfo> _itemsMap;

        public ItemInfo GetItemInfo(int itemId)
        {
            ItemInfo info;
            _itemsMap.TryGetValue(itemId, out info);

            return info;
        }

        public T GetItemInfo<T>(int itemId) where T : ItemInfo
        {
            ItemInfo info;
            _itemsMap.TryGetValue(itemId, out info);
            // Unity's object test rejects missing entries, and a type mismatch with T still yields
            // null through as.
            if (info)
                return info as T;

            return null;
        }


        public ItemInfo GetItemInfo(string itemAssetName)
        {
            // Linear scan of the raw list by asset name, usable before Initialize; the first match
            // wins.
            return Array.Find(itemInfoList,
                item => item.name == itemAssetName);
        }


        public int GetCategoryItemsCount(ItemCategoryInfo category)
        {
            List<ItemInfo> found;
            if (_categoryMap.TryGetValue(category, out found))
                return found.Count;

            return 0;
        }

        public ItemInfo GetCategoryItem(ItemCategoryInfo category, int index)
        {
            List<ItemInfo> found;
            // Only the upper bound is checked, so index must not be negative.
            if (_categoryMap.TryGetValue(category, out found) && index < found.Count)
                return found[index];

            return null;
        }

        public List<ItemInfo> GetCategoryItems(ItemCategoryInfo category)
        {
            List<ItemInfo> found;

            // Returns a copy that callers may change without affecting the index; an unknown
            // category gives null, not an empty list.
            if (_categoryMap.TryGetValue(category, out found))
                return new List<ItemInfo>(found);

            return null;
        }


    }

}
