using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	/// <summary>
	/// Picks dispatchAmount items by weighted chance without replacement, except on the last draw,
	/// with a random quantity for each.
	/// </summary>
	[CreateAssetMenu(fileName = "LootItemProbTable", menuName = "TalviNix/Inventory/LootItemProbTable")]
	public class LootItemProbTable : ItemDispatchTable
	{
		[System.Serializable]
		public class LootItem
		{
			public ItemInfo info;
			/// <summary>
			/// Weights are relative. The sum of the acquirable items is the range that draws are
			/// taken from.
			/// </summary>
			[Range(1, 100)]
			public float probability = 100;
			public int minAmount = 1;
			public int maxAmount = 1;
		}

		private class ItemData
		{
			public int tableIndex;
			/// <summary>
			/// The cumulative weight of the acquirable items before this one. For weights 50, 30
			/// and 20 the levels are 0, 50 and 80, with a total of 100.
			/// </summary>
			public float probabilityLevel;
		}

		public int dispatchAmount = 1;
		public LootItem[] items;
		
		private List<ItemData> _availableItems;
		private List<DispatchItem> _generatedItems;
		private float _totalProbability;

		public override List<DispatchItem> Generate(IItemContainer container, System.Action<DispatchItem> itemFoundCallback = null)
		{
			// Get available items
			_generatedItems = new List<DispatchItem>();

			if (_CanGenerate())
			{
				_availableItems = new List<ItemData>();

				// Clear collection
				_availableItems.Clear();
				float prob = 0;
				
				// Collect available items in the storage and their propbability
				for (int i = 0; i < items.Length; i++)
				{
					// Filter out already owned avatars
					if(container == null || items[i].info.CanBeAcquired(container))
					{
						_availableItems.Add(new ItemData()
						{
							tableIndex = i,
							probabilityLevel = prob
						});

						prob += items[i].probability;
					}
				}
				_totalProbability = prob;

				// Generate the amount required
				for (int i = 0; i < dispatchAmount; i++)
				{
					// If we run out, stop everything
					if(_availableItems.Count == 0)
					{
						return _generatedItems;
					}

					float probabilityIndex = Random.Range(0, _totalProbability);

					// Find first lower probability item in list
					int itemIndex = 0;
					// Stops at the first level above the draw, so the chosen item is the one
					// before it. With levels 0, 50 and 80, a draw of 60 stops at index 2 and
					// selects index 1.
					while(itemIndex < _availableItems.Count && probabilityIndex >= _availableItems[itemIndex].probabilityLevel)
					{
						itemIndex++;
					}

					// It ends in 1 too much, so remove that unit
					if(itemIndex >= 1)
					{
						// The last draw does not shrink the list, because nothing is drawn after
						// it.
						_DispatchItem(itemIndex - 1, i < dispatchAmount - 1);
					}
				}
			}

			return _generatedItems;
		}

		private void _DispatchItem(int availableItemIndex, bool shrinkList)
		{
			LootItem selectedItem = items[_availableItems[availableItemIndex].tableIndex];

			// We have found our gift within the list! (or did we?)
			// Get quantity.
			int quantity = UnityEngine.Random.Range(selectedItem.minAmount, selectedItem.maxAmount + 1);

			_generatedItems.Add(new DispatchItem()
			{
				info = selectedItem.info,
				quantity = quantity
			});

			// Lets remove it from the list for the next dispatch.
			if(shrinkList)
			{
				_availableItems.RemoveAt(availableItemIndex);
				if(_availableItems.Count > 0)
				{
					// Shrink the levels remaining above the selected item
					for (int i = availableItemIndex; i < _availableItems.Count; i++)
					{
						// Items after the removed one move down by its weight, so the levels stay
						// contiguous. Removing the 30 from 0, 50, 80 leaves 0, 50.
						_availableItems[i].probabilityLevel -= selectedItem.probability;
					}

					// And regenerate total probability
					var lastItem = _availableItems[_availableItems.Count - 1];
					// The total is rebuilt as the last level plus the last weight.
					_totalProbability = lastItem.probabilityLevel + items[lastItem.tableIndex].probability;
				}
			}
		}
	}
}
