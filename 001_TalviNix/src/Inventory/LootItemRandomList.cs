/*
 * Rolls an independent quantity for each item the container can acquire and keeps only the items
 * whose roll is not zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootItemRandomQuantityList", menuName = "TalviNix/Inventory/LootItemRandomQuantityList")]
	public class LootItemRandomList : ItemDispatchTable
	{
		[System.Serializable]
		public class LootItem
		{
			public ItemInfo info;
			public int minAmount = 0;
			public int maxAmount = 1;
		}

		public LootItem[] items;

		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			List<DispatchItem> results = new List<DispatchItem>();

			if (_CanGenerate())
			{
				for (int i = 0; i < items.Length; i++)
				{
					if (container == null || items[i].info.CanBeAcquired(container))
					{
						// Integer Random.Range excludes its maximum, hence the +1; e.g. min 0 and
						// max 1 give 0 or 1 with even odds, and a 0 drops the item.
						int quantity = UnityEngine.Random.Range(items[i].minAmount, items[i].maxAmount + 1);
						if (quantity != 0)
						{
							results.Add(new DispatchItem()
							{
								info = items[i].info,
								quantity = quantity
							});
						}
					}
				}
			}
			return results;
		}
	}
}
