/*
 * Dispatch table that combines child tables: Generate runs each entry of tables in order with the
 * same container and callback and joins their results, or returns an empty list when _CanGenerate
 * refuses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "ItemTableSet", menuName = "TalviNix/Inventory/ItemTableSet")]
	public class ItemTableSet : ItemDispatchTable
	{
		public ItemDispatchTable[] tables;

		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			List<DispatchItem> results = new List<DispatchItem>();

			if (_CanGenerate())
			{
				for (int i = 0; i < tables.Length; i++)
				{
					List<DispatchItem> items = tables[i].Generate(container, itemFoundCallback);
					results.AddRange(items);
				}
			}
			return results;
		}
	}
}
