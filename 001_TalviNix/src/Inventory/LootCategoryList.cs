/*
 * Picks one random item, with quantity 1, from a database category, keeping only items the
 * container can still acquire; a null container makes every category item eligible.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootCategoryList", menuName = "TalviNix/Inventory/LootCategoryList")]
	public class LootCategoryList : ItemDispatchTable
	{
		public ItemCategoryInfo category;

		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			var items = new List<DispatchItem>();

			if (_CanGenerate())
			{
				var eligibleList = new List<ItemInfo>();

				int categoryItemCount = GameManagers.Inventory.Database.GetCategoryItemsCount(category);
				for (int i = 0; i < categoryItemCount; i++)
				{
					ItemInfo item = GameManagers.Inventory.Database.GetCategoryItem(category, i);
					
					// Filter out already owned avatars
					if (container == null || item.CanBeAcquired(container))
					{
						eligibleList.Add(item);
					}
				}

				// With nothing eligible the result stays empty; otherwise every eligible item has
				// equal chance, e.g. 4 items give 25 percent each.
				if(eligibleList.Count > 0)
				{
					items.Add(new DispatchItem()
					{
						info = eligibleList[UnityEngine.Random.Range(0,eligibleList.Count)],
						quantity = 1
					});
				}
			}
			return items;
		}
	}
}
