/*
 * Returns every configured item, ignoring the container, the callback and _CanGenerate, so
 * ownership does not filter it; the list holds the same DispatchItem objects as the asset array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootItemListForced", menuName = "TalviNix/Inventory/LootItemListForced")]
	public class LootItemListForced : ItemDispatchTable
	{
		public DispatchItem[] items;
		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			List<DispatchItem> dispatchList = new List<DispatchItem>();
			for(int i =0; i < items.Length;i++)
			{
				dispatchList.Add(items[i]);
			}
			return dispatchList;
		}
	}
}
