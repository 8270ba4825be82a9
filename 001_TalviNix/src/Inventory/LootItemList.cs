using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	/// <summary>
	/// Passes through every listed item the container can still acquire.
	/// </summary>
	[CreateAssetMenu(fileName = "LootItemList", menuName = "TalviNix/Inventory/LootItemList")]
	public class LootItemList : ItemDispatchTable
	{
		public DispatchItem[] items;

		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			List<DispatchItem> dispatchList = new List<DispatchItem>();

			if (_CanGenerate())
			{
				// Add each item to the roll
				for (int i = 0; i < items.Length; i++)
				{
					// Check the item has not already been claimed by the container
					if(container != null && !items[i].info.CanBeAcquired(container))
					{
						// Items the container can no longer acquire are not dispatched. They are
						// reported through the callback instead, if one is given.
						if(itemFoundCallback != null)
						{
							itemFoundCallback(items[i]);
						}
					}
					else
					{
						dispatchList.Add(items[i]);
					}
				}
			}

			return dispatchList;
		}
	}
}
