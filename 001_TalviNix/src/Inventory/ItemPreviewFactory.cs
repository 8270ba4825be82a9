/*
 * Maps items to preview prefabs and spawns those previews. Awake builds two lookup tables keyed by
 * id, one from the per-category entries and one from the per-item entries. Get checks both tables,
 * and an item-specific prefab overrides its category's prefab. The chosen prefab is instantiated
 * and must carry an ItemPreview component, which is then bound to the item. Otherwise the instance
 * is destroyed and null is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	public class ItemPreviewFactory : MonoBehaviour
	{
		[Serializable]
		public class CategoryPreview
		{
			public ItemCategoryInfo category;
			public GameObject       previewPrefab;
		}
		
		[Serializable]
		public class SingleItemPreview
		{
			public ItemInfo itemInfo;
			public GameObject previewPrefab;
		}

		public  CategoryPreview[]               categories;
		public  SingleItemPreview[]             items;
		private Dictionary<int, GameObject>     _categoryPreviews;
		private Dictionary<int, GameObject>     _itemPreviews;

		void Awake()
		{
			// read all configured category previews
			_categoryPreviews = new Dictionary<int, GameObject>();
			for (int i = 0; i < categories.Length; ++i)
			{
				// This assigns through the indexer rather than Add, so a repeated category id
				// keeps the last entry's prefab instead of throwing.
				_categoryPreviews[categories[i].category.id] = categories[i].previewPrefab;
			}
			
			// read all configured itempreviews
			_itemPreviews = new Dictionary<int, GameObject>();
			for (int i = 0; i < items.Length; ++i)
			{
				_itemPreviews[items[i].itemInfo.id] = items[i].previewPrefab;
			}
		}

		public ItemPreview Get(ItemInfo itemInfo)
		{
			GameObject prefab = null;
			_categoryPreviews.TryGetValue(itemInfo.category.id, out prefab);

			GameObject itemPrefab = null;
			_itemPreviews.TryGetValue(itemInfo.id, out itemPrefab);
			
			if (itemPrefab != null)
				prefab = itemPrefab;

			if (prefab)
			{
				GameObject go = Instantiate(prefab);
				if (go)
				{
					ItemPreview preview = go.GetComponent<ItemPreview>();
					if (preview == null)
					{
						Debug.LogErrorFormat("[ItemInventory] Preivew item for item {0} does not have an ItemPreview component!", itemInfo.name);
						Destroy(go);
						return null;
					}
					preview.SetItem(itemInfo);
					return preview;
				}
			}

			return null;
		}
	}

}
